/*
 * Holds a capture device's display name and a flag marking it as a video camera, judged from its
 * device path or name.
 */
using System;
using NorbeRa.DirectX;

namespace NorbeRa.Multimedia
{
    public sealed class CaptureDeviceDescriptor
    {
        internal CaptureDeviceDescriptor(VideoCaptureDevice device)
        {
            this.Name = device.Name;
            // Both tests lowercase first, so they ignore case: a path containing "camcorder" or a
            // name containing the second fixed substring sets the flag.
            this.IsVideoCamera = device.DevicePath.ToLower().Contains("camcorder") || this.Name.ToLower().Contains("microsoft");
        }

        public String Name { get; private set; }
        public Boolean IsVideoCamera { get; private set; }
    }
}
