using NorbeRa.Properties;
using System;

namespace NorbeRa.Helpers {
    /// <summary>
    ///     Specialisation of display based on a windows forms screen
    /// </summary>
    internal class WindowsFormsDisplay : IDisplay {
        #region Properties

        /// <summary>
        ///     Gets the width of the screen.
        /// </summary>
        /// <value>The width.</value>
        public int Width { get; internal set; }

        /// <summary>
        ///     Gets the height of the screen.
        /// </summary>
        /// <value>The height.</value>
        public int Height { get; internal set; }

        /// <summary>
        ///     Gets a value indicating whether this instance is the primary screen.
        /// </summary>
        /// <value><c>true</c> if primary; otherwise, <c>false</c>.</value>
        public bool Primary { get; internal set; }

        /// <summary>
        ///     Gets the index of the display (used for association between the device and a user friendly name).
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; internal set; }

        /// <summary>
        ///     Gets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName { get; internal set; }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="IDisplay" /> been selected for projection.
        /// </summary>
        /// <value>
        ///     <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public bool Selected { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Selects this instance.
        /// </summary>
        public void Select() {
            // The event fires on every call, even when Selected was already true, so handlers must
            // tolerate repeats.
            Selected = true;
            if (SelectedChanged != null) {
                SelectedChanged(this, new EventArgs());
            }
        }

        /// <summary>
        ///     Deselects this instance.
        /// </summary>
        public void Deselect() {
            // As with Select, the event fires even when nothing changed.
            Selected = false;
            if (SelectedChanged != null) {
                SelectedChanged(this, new EventArgs());
            }
        }
        #endregion

        #region Events

        /// <summary>
        ///     Fires whenever the Selected property changes
        /// </summary>
        public event EventHandler SelectedChanged;
        #endregion

        #region Overrides

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            // The resource format strings get Index, Width and Height as arguments 0, 1 and 2; a
            // placeholder beyond those makes string.Format throw.
            return string.Format(Primary ? Resources.PrimaryScreenName : Resources.SecondaryScreenName, Index, Width, Height);
        }
        #endregion
    }
}
