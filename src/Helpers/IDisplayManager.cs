/*
 * Describes screens that output can be shown on, each selectable with an event for selection
 * changes, and a manager that lists and refreshes them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorbeRa.Helpers
{
    public interface IDisplay
    {
        int Width { get; }
        int Height { get; }
        bool Primary { get; }
        int Index { get; }
        string DeviceName { get; }
        bool Selected { get; }

        void Select();
        void Deselect();

        event EventHandler SelectedChanged;
    }

    public interface IDisplayManager
    {
        IList<IDisplay> Displays { get; }
        void Refresh();
    }
}
