using NorbeRa.Backgrounds;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Background Options for the application
    /// </summary>
    [Serializable]
    public class BackgroundOptions : ICloneable {
        #region Private Members

        private BackgroundType m_backgroundType;
        private Color m_solidColour;
        private string m_picturePath;
        #endregion

        #region Constructors

        /// <summary>
        ///     Constructs a new background options class
        /// </summary>
        public BackgroundOptions() {
            // Type is set before Colour. The Colour setter then forces SolidColour and rebuilds
            // DefaultBackground in black.
            Type = BackgroundType.SolidColour;
            Colour = Color.Black;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the type of the background.
        /// </summary>
        /// <value>The type of the background.</value>
        public BackgroundType Type {
            get { return m_backgroundType; }
            set {
                m_backgroundType = value;

                // Builds DefaultBackground from the current Colour or PicturePath. Other type
                // values leave DefaultBackground unchanged.
                switch (m_backgroundType) {
                    case BackgroundType.SolidColour:
                        DefaultBackground = new SolidColourBackground(Colour);
                        break;
                    case BackgroundType.Picture:
                        DefaultBackground = new ImageBackground(PicturePath);
                        break;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the colour.
        /// </summary>
        /// <value>The colour.</value>
        [XmlIgnore]
        public Color Colour {
            get { return m_solidColour; }
            set {
                m_solidColour = value;
                // Choosing a colour always switches to a solid background and drops the picture
                // path.
                m_backgroundType = BackgroundType.SolidColour;
                m_picturePath = null;
                DefaultBackground = new SolidColourBackground(m_solidColour);
            }
        }

        /// <summary>
        ///     Gets or sets the int colour.
        /// </summary>
        /// <value>The int colour.</value>
        [XmlElement("Colour")]
        [Browsable(false)]
        public int IntColour {
            // Color is stored as an ARGB int, for example Black is -16777216 (0xFF000000). On load
            // this runs after Type and resets to solid. PicturePath, read last, switches back to a
            // picture only if the file exists.
            get { return Colour.ToArgb(); }
            set { Colour = Color.FromArgb(value); }
        }

        /// <summary>
        ///     Gets or sets the path of the picturePath (blank if the background is not
        ///     using a picture).
        /// </summary>
        /// <value>The picture path.</value>
        public string PicturePath {
            get { return m_picturePath; }
            set {
                m_picturePath = value;

                // A null or missing file falls back to solid black. The path is still kept, but
                // Type reports SolidColour.
                if ((m_picturePath != null) && File.Exists(m_picturePath)) {
                    DefaultBackground = new ImageBackground(m_picturePath);
                    m_backgroundType = BackgroundType.Picture;
                } else {
                    DefaultBackground = new SolidColourBackground(Color.Black);
                    m_backgroundType = BackgroundType.SolidColour;
                }
            }
        }

        /// <summary>
        ///     Gets the default background.
        /// </summary>
        /// <value>The default background.</value>
        [XmlIgnore]
        public IBackground DefaultBackground { get; private set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public BackgroundOptions Clone() {
            var result = new BackgroundOptions();

            // Replays the setter for the active type, so the clone gets its own background object
            // rather than a shared one.
            switch (Type) {
                case BackgroundType.SolidColour:
                    result.Colour = Colour;
                    break;
                case BackgroundType.Picture:
                    result.PicturePath = PicturePath;
                    break;
            }

            return result;
        }

        object ICloneable.Clone() {
            return Clone();
        }
        #endregion

        #region Overrides

        public override bool Equals(object other) {
            if ((other == null) || !(other is BackgroundOptions)) {
                return false;
            }

            var backgroundOptions = other as BackgroundOptions;

            // Only the field that matters for the current type is compared.
            if (Type != backgroundOptions.Type) {
                return false;
            }

            switch (Type) {
                case BackgroundType.SolidColour:
                    return Colour.Equals(backgroundOptions.Colour);

                case BackgroundType.Picture:
                    return (PicturePath == backgroundOptions.PicturePath);
            }

            return true;
        }

        public override int GetHashCode() {
            // Hashing on Type alone is consistent with Equals, because equal instances always
            // share a Type.
            return Type.GetHashCode();
        }
        #endregion
    }
}
