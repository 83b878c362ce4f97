/*
 * Defines media content that plays into one or more WinForms controls, with stop, pause, seek,
 * volume, mute and repeat, and a state of Stopped, Playing or Paused.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace NorbeRa
{
    public enum PlayableState
    {
        Stopped,
        Playing,
        Paused
    }

    public interface IPlayable : IContentItem
    {
        PlayableState State { get; }
        bool IsPlayable { get; }
        bool Play(Control host);
        bool Play(IList<Control> hosts);
        void AddControl(Control control);
        void RemoveControl(Control control);
        bool PauseResume();
        bool Stop();
        bool CanPause { get; }
        bool CanSeek { get; }
        TimeSpan Duration { get; }
        TimeSpan Position { get; set; }
        bool ToggleMute(bool mute);
        int Volume { get; set; }
        bool SingleInstance { get; }
        bool Repeat { get; set; }
    
        event EventHandler Stopped;
    }
}
