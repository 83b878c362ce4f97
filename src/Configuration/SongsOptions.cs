using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Specific options for configuring the song lyric display.
    /// </summary>
    public class SongsOptions : ICloneable {
        public SongsOptions() {
            this.ShowSongKeyInformation = false;
            this.SongKeySize = 10;
            this.SongKeyColour = Color.White;
            // SongKeyAlignment is a plain int that takes the TextAlignment constants.
            this.SongKeyAlignment = TextAlignment.Top;
            this.ShowCopyright = true;
        }

        public bool ShowSongKeyInformation {
            get;set;
        }

        /// <summary>
        /// Gets or sets the alignment for the key.
        /// </summary>
        public int SongKeyAlignment {
            get; set;
        }

        public int SongKeySize
        {
            get; set;
        }

        /// <summary>
        /// XmlSerializer skips this Color. IntSongKeyColour below carries it as a packed ARGB int.
        /// </summary>
        [XmlIgnore()]
        public Color SongKeyColour { 
            get; 
            set; 
        }

        /// <summary>
        /// Saves the song key colour as an integer for better 
        /// serializer control.
        /// </summary>
        [XmlElement("SongKeyColour")]
        [Browsable(false)]
        public int IntSongKeyColour {
            get {
                // Color.White packs to 0xFFFFFFFF, which is written as -1 in the XML.
                return this.SongKeyColour.ToArgb();
            }
            set {
                this.SongKeyColour = Color.FromArgb(value);
            }
        }

        /// <summary>
        /// Gets or sets whether the copyright is shown.
        /// </summary>
        public bool ShowCopyright { get; set; }
    
        /// <summary>
        /// Copies each property. A property added to the class must also be added here, or clones
        /// will lose it.
        /// </summary>
        public SongsOptions Clone() {
            return new SongsOptions {
                ShowSongKeyInformation = ShowSongKeyInformation,
                SongKeyAlignment = SongKeyAlignment,
                SongKeyColour = SongKeyColour,
                SongKeySize = SongKeySize,
                ShowCopyright = ShowCopyright
            };
        }

        object ICloneable.Clone() {
            return Clone();
        }
    }
}
