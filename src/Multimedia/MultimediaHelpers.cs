/*
 * Enumerations for how a PowerPoint show advances and which kind a multimedia file is.
 */
using System.Windows.Forms;
using NorbeRa.Overlays;
using NorbeRa.Configuration;

namespace NorbeRa.Multimedia
{
    public enum PowerPointShowMode
    {
        Manual,
        UseTimings
    }

    public enum MultimediaFileType
    {
        None,
        Image,
        Video,
    }
}
