using System;
using System.Linq;
using log4net.Core;
using Microsoft.Win32;
using NorbeRa.BibleSupport;

namespace NorbeRa.Configuration {
    /// <summary>
    /// Per-user Bible choices stored as one pipe-delimited string in the user's registry key. Every
    /// accepted setter rewrites the whole string immediately.
    /// </summary>
    public sealed class PerUserBibleOptions {
        #region Private Member Variables
        private string m_primaryBibleName;
        private string m_secondaryBibleName;
        private BibleViewOrientation m_orientation;
        private bool m_oneVersePerSlide;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PerUserBibleOptions"/> class.
        /// </summary>
        public PerUserBibleOptions() {
            // Construction reads the registry.
            LoadBibleSelectionOptions();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets whether this instance is read only.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the name of the primary Bible.
        /// </summary>
        public string PrimaryBibleName {
            get {
                return m_primaryBibleName;
            }
            set {
                // When ReadOnly is set, or the value is null or empty, the assignment is silently
                // ignored, so the primary name cannot be cleared this way.
                if (!ReadOnly && !string.IsNullOrEmpty(value)) {
                    m_primaryBibleName = value;
                    SaveBibleSelectionOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the secondary Bible.
        /// </summary>
        public string SecondaryBibleName {
            get {
                return m_secondaryBibleName;
            }
            set {
                if (!ReadOnly) {
                    m_secondaryBibleName = value;
                    SaveBibleSelectionOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Bible view orientation.
        /// </summary>
        public BibleViewOrientation Orientation {
            get {
                return m_orientation;
            }
            set {
                if (!ReadOnly) {
                    m_orientation = value;
                    SaveBibleSelectionOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show one verse of Scripture per slide.
        /// </summary>
        public bool OneVersePerSlide {
            get {
                return m_oneVersePerSlide;
            }
            set {
                if (!ReadOnly) {
                    m_oneVersePerSlide = value;
                    SaveBibleSelectionOptions();
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Loads the bible selection options.
        /// </summary>
        private void LoadBibleSelectionOptions() {
            string options;
            using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(false))
                options = registry.GetValue(Constants.BibleSelectionOptionsRegValue) as string;

            ReadOptionsFromString(options);
        }

        /// <summary>
        /// Saves the bible selection options.
        /// </summary>
        private void SaveBibleSelectionOptions() {
            Logger.Log(Level.Debug, "ENTER: SaveBibleSelectionOptions");

            try {
                // Registry errors propagate to the setter's caller after the field has already
                // changed.
                using (var registry = NorbeRaSystem.OpenUsersRegistryKey(true)) {
                    // Example: primary "KJV", no secondary, one verse per slide gives
                    // "KJV||<orientation>|True". A null secondary is written as empty.
                    string selectionOptions = string.Format("{0}|{1}|{2}|{3}", PrimaryBibleName, SecondaryBibleName ?? string.Empty, Orientation, OneVersePerSlide);
                    registry.SetValue(Constants.BibleSelectionOptionsRegValue, selectionOptions);
                }
            } finally {
                Logger.Log(Level.Debug, "EXIT: SaveBibleSelectionOptions");
            }
        }

        /// <summary>
        /// Reads the options from string.
        /// </summary>
        /// <param name="options">The options.</param>
        private void ReadOptionsFromString(string options) {
            try {
                string selectionOptions;
                using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(false))
                    selectionOptions = registry.GetValue(Constants.BibleSelectionOptionsRegValue) as string;

                if (!string.IsNullOrEmpty(selectionOptions)) {
                    // Fields are positional. A shorter string leaves the remaining members at
                    // their current values.
                    string[] parsedOptions = selectionOptions.Split(new char[] {'|'});

                    //Get the primary bible
                    if (parsedOptions.Length >= 1) {
                        m_primaryBibleName = parsedOptions[0];
                    }

                    //Get the secondary bible
                    if (parsedOptions.Length >= 2) {
                        // An empty second field yields an empty string, not null.
                        m_secondaryBibleName = parsedOptions[1];
                    }

                    //Get the orientation
                    if (parsedOptions.Length >= 3) {
                        // Unknown text makes Enum.Parse throw. Fields read before it stay set, and
                        // the one-verse flag is then skipped.
                        m_orientation =
                                (BibleViewOrientation) Enum.Parse(typeof (BibleViewOrientation), parsedOptions[2]);
                    }

                    //Whether to show one verse per slide
                    if (parsedOptions.Length >= 4) {
                        bool showOneVersePerSlide = false;

                        // Unparseable text leaves the flag false.
                        bool.TryParse(parsedOptions[3], out showOneVersePerSlide);
                        m_oneVersePerSlide = showOneVersePerSlide;
                    }
                }
            } catch (Exception ex) {
                // Errors are logged and swallowed, so bad stored options never stop construction.
                Logger.Log(Level.Error, "Unable to read user's search options. {0}", ex.Message);
            } finally {
                Logger.Log(Level.Debug, "EXIT: LoadBibleSelectionOptions");
            }
        }
        #endregion
    }
}
