using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     Holds general application options (and writes the options to disk)
    /// </summary>
    /// <remarks>
    ///     All the display and text options are stored in the same PropertyGrid so they are both
    ///     seperate settings (for use in the ApplicationSettings class) and part of the ApplicationOptions
    ///     class
    /// </remarks>
    [Serializable]
    [XmlRoot("Options")]
    public class ApplicationOptions : ICloneable {
        #region Constructors

        /// <summary>
        ///     Constructs a new ApplicationOptions class
        /// </summary>
        public ApplicationOptions() {
            // Every section is created here so that new instances, and Clone, never meet a null
            // section.
            GeneralOptions = new GeneralOptions();
            BibleOptions = new BibleOptions();
            SongsOptions = new TextContentOptions();
            SongsOptions2 = new SongsOptions();
            ScripturesOptions = new TextContentOptions();
            OverlayOptions = new OverlayOptions();
            MultimediaOptions = new MultimediaOptions();

            // Set after the sections are built. A loaded file replaces it with its stored value,
            // because XmlSerializer runs this constructor first.
            OverlayOptions.HorizontalAlignment = StringAlignment.Far;
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Saves this instance to disk.
        /// </summary>
        public void SaveToDisk() {
            // Failures are only traced, never thrown, so callers cannot tell whether the save
            // succeeded.
            try {
                string filename = GetOptionsFilename();

                // The settings folder may not exist before the first save.
                if (!Directory.Exists(Path.GetDirectoryName(filename))) {
                    Trace.TraceInformation("Creating settings directory in {0}", Path.GetDirectoryName(filename));
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }

                Trace.TraceInformation("Saving options to: {0}", filename);

                var serializer = new XmlSerializer(typeof(ApplicationOptions));

                // FileMode.Create truncates an existing file, so a shorter document leaves no old
                // trailing bytes.
                using (var stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite)) {
                    serializer.Serialize(stream, this);
                }
            } catch (Exception ex) {
                Trace.TraceError("Failed to write options: {0}", ex.Message);
            }
        }

        /// <summary>
        ///     Loads from the disk.
        /// </summary>
        /// <returns>The application options or a default set if not found</returns>
        public static ApplicationOptions LoadFromDisk() {
            ApplicationOptions result = null;

            try {
                Trace.TraceInformation("Loading options from disk");

                if (!File.Exists(GetOptionsFilename())) {
                    Trace.TraceWarning("Cannot find configuration options");
                } else {
                    string filename = GetOptionsFilename();
                    Trace.TraceInformation("Loading options from: {0}", filename);

                    var serializer = new XmlSerializer(typeof(ApplicationOptions));

                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                        // Elements absent from the file keep the constructor's defaults.
                        result = serializer.Deserialize(stream) as ApplicationOptions;
                    }
                }
            } catch (Exception ex) {
                Trace.TraceError("Failed to load options: {0}", ex.Message);
            }

            // A missing file, an unreadable file and invalid XML all end up with default options.
            if (result == null) {
                result = new ApplicationOptions();
            }

            return result;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the general options for the application
        /// </summary>
        /// <value>The general options.</value>
        public GeneralOptions GeneralOptions { get; set; }

        /// <summary>
        ///     Gets or sets the bible options
        /// </summary>
        /// <value>The bible options.</value>
        public BibleOptions BibleOptions { get; set; }

        /// <summary>
        ///     Gets or sets the songs options
        /// </summary>
        /// <value>The songs options.</value>
        public TextContentOptions SongsOptions { get; set; }

        /// <summary>
        ///     Gets or sets the songs options 2
        /// </summary>
        /// <value>The songs options 2.</value>
        public SongsOptions SongsOptions2 { get; set; }

        /// <summary>
        ///     Gets or sets the text content options
        /// </summary>
        /// <value>The text content options</value>
        public TextContentOptions ScripturesOptions { get; set; }

        /// <summary>
        ///     Gets or sets the overlay options
        /// </summary>
        /// <value>The overlay options</value>
        public OverlayOptions OverlayOptions { get; set; }

        /// <summary>
        ///     Gets or sets the multimedia options
        /// </summary>
        /// <value>The multimedia options.</value>
        public MultimediaOptions MultimediaOptions { get; set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public ApplicationOptions Clone() {
            // Deep copy: each section clones itself. Every section must be non-null here.
            return new ApplicationOptions {
                GeneralOptions = GeneralOptions.Clone(),
                BibleOptions = BibleOptions.Clone(),
                SongsOptions = SongsOptions.Clone(),
                SongsOptions2 = SongsOptions2.Clone(),
                ScripturesOptions = ScripturesOptions.Clone(),
                OverlayOptions = OverlayOptions.Clone(),
                MultimediaOptions = MultimediaOptions.Clone()
            };
        }

        /// <summary>
        /// The explicit interface member returns the same typed deep copy.
        /// </summary>
        object ICloneable.Clone() {
            return Clone();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Stored in the machine-wide application data folder, so all users share one options file.
        /// </summary>
        private static string GetOptionsFilename() {
            return
                Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.NorbeRa),
                    Constants.OptionsFile);
        }
        #endregion
    }
}
