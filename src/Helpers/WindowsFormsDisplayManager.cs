using System.Collections.Generic;
using System.Windows.Forms;

namespace NorbeRa.Helpers {
    /// <summary>
    ///     The displays attached to this machine, as Windows Forms screens
    /// </summary>
    public class WindowsFormsDisplayManager : IDisplayManager {
        /// <summary>
        /// Refresh clears this list and fills it again, so earlier results are replaced rather than
        /// appended.
        /// </summary>
        private readonly List<IDisplay> m_displays = new List<IDisplay>();

        public WindowsFormsDisplayManager() {
            Refresh();
        }

        /// <summary>
        ///     Gets the displays found by the last refresh.
        /// </summary>
        public IList<IDisplay> Displays {
            // A read-only wrapper over the live list, so a later Refresh shows through any wrapper
            // already handed out.
            get { return m_displays.AsReadOnly(); }
        }

        /// <summary>
        ///     Lists the screens again.
        /// </summary>
        public void Refresh() {
            m_displays.Clear();

            foreach (var screen in Screen.AllScreens) {
                m_displays.Add(new WindowsFormsDisplay {
                    Index = m_displays.Count + 1,
                    Primary = screen.Primary,
                    DeviceName = screen.DeviceName,
                    Width = screen.Bounds.Width,
                    Height = screen.Bounds.Height
                });
            }
        }
    }
}
