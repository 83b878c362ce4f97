using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Overlay options for the application
    /// </summary>
    [Serializable]
    public class OverlayOptions : TextOptions, ICloneable {
        /// <summary>
        /// Alpha 128 makes a roughly half-transparent dark grey.
        /// </summary>
        private static readonly Color DefaultBackgroundColour = Color.FromArgb(128, 32, 32, 32);

        #region Constructors

        /// <summary>
        ///     Constructs a new OverlayOptions class
        /// </summary>
        public OverlayOptions() {
            AutoUpdateSpeed = 1;
            BackgroundColour = DefaultBackgroundColour;
            Alignment = TextAlignment.Top;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the auto update speed.
        /// </summary>
        /// <value>The auto update speed.</value>
        public int AutoUpdateSpeed { get; set; }

        /// <summary>
        ///     Gets or sets the colour of the background.
        /// </summary>
        /// <value>The colour of the background.</value>
        [XmlIgnore]
        public Color BackgroundColour { get; set; }

        /// <summary>
        ///     Gets or sets the colour of the background for the int.
        /// </summary>
        /// <value>The colour of the background for the int.</value>
        [XmlElement("BackgroundColour")]
        [Browsable(false)]
        public int IntBackgroundColour {
            // Color is stored as an ARGB int for XML. The default 0x80202020 is stored as
            // -2145378272.
            get { return BackgroundColour.ToArgb(); }
            set { BackgroundColour = Color.FromArgb(value); }
        }

        /// <summary>
        /// Gets or sets the alignment of the overlay text
        /// </summary>
        public int Alignment { get; set; }
        #endregion

        public OverlayOptions Clone() {
            var result = new OverlayOptions();
            // DoClone copies the inherited TextOptions fields; only the overlay-specific fields
            // are copied below.
            DoClone(result);

            result.AutoUpdateSpeed = AutoUpdateSpeed;
            result.BackgroundColour = BackgroundColour;
            result.Alignment = Alignment;
            return result;
        }

        object ICloneable.Clone() {
            return Clone();
        }
    }
}
