using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorbeRa.Configuration {
    /// <summary>
    ///     General options for the application, allows the setting/retrieval of a the
    ///     live display screen (we automatically create a screen object from the string
    ///     device name)
    /// </summary>
    [Serializable]
    public class GeneralOptions : ICloneable {
        #region Private Member Variables

        /// <summary>
        /// Holds the screen device name as Base64 of its UTF-8 bytes; both LiveScreenName and
        /// LiveScreenEncodedName read and write this one field.
        /// </summary>
        private string m_encodedScreenDeviceName;
        #endregion

        #region Constructors

        /// <summary>
        ///     Constructs a new general options class
        /// </summary>
        public GeneralOptions() {
            // Goes through LiveScreenName so the field always starts out as valid Base64.
            LiveScreenName = Screen.PrimaryScreen.DeviceName;
            
            //Default to using the user's locale for dates and times
            UseDefaultLocale = true;
            LocaleName = null;

            //Always default to using accent safe searching
            UseAccentSafeSearching = true;
            CclLicenseNumber = string.Empty;

            RecordSongUsage = false;
            ShowBackgroundOnBlack = false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the live screen encoded name.
        /// </summary>
        /// <remarks>The property is used allow us to save the monitor details
        ///     to the configuration file</remarks>
        /// <value>The live screen encoded name.</value>
        public string LiveScreenEncodedName {
            // This is the form written to the XML, since LiveScreenName is ignored by the
            // serializer; a value that is not valid Base64 makes LiveScreenName throw on read.
            get { return m_encodedScreenDeviceName; }
            set { m_encodedScreenDeviceName = value; }
        }

        /// <summary>
        ///     Gets or sets the name of the live screen.
        /// </summary>
        /// <value>The name of the live screen.</value>
        [XmlIgnore]
        public string LiveScreenName {
            // Decodes on every read, so a round trip through the setter returns the same string.
            get {
                var encoded = Convert.FromBase64String(m_encodedScreenDeviceName);
                return (Encoding.UTF8.GetString(encoded));
            }
            set {
                var encoded = Encoding.UTF8.GetBytes(value);
                m_encodedScreenDeviceName = Convert.ToBase64String(encoded);
            }
        }
        
        /// <summary>
        /// Gets or sets whether to use the default locale for date and time formatting
        /// </summary>
        public bool UseDefaultLocale { get; set; }

        /// <summary>
        /// Gets or sets the locale's name (only used if the custom flag is set to false)
        /// </summary>
        public string LocaleName { get; set; }

        /// <summary>
        /// Gets or sets whether to use accent safe searching.
        /// </summary>
        public bool UseAccentSafeSearching { get; set; }
        
        /// <summary>
        /// Gets or sets the CCL license number.
        /// </summary>
        public string CclLicenseNumber { get; set; }

        /// <summary>
        /// Gets or sets whether song usages of songs selected for the live display are recorded
        /// </summary>
        public bool RecordSongUsage { get; set; }

        /// <summary>
        /// Gets or sets whether the background is shown when the display is blacked out
        /// </summary>
        public bool ShowBackgroundOnBlack { get; set; }

        /// <summary>
        ///     Gets or sets the live screen.
        /// </summary>
        /// <value>The live screen.</value>
        [XmlIgnore]
        public Screen LiveScreen {
            get {
                try {
                    foreach (var screen in Screen.AllScreens) {
                        Logger.Log("Screen name " + screen.DeviceName);
                    }
                    StringBuilder asciiName = new StringBuilder();

                    // Skips leading backslashes and dots, then takes the first run of letters and
                    // digits; "\\.\DISPLAY1" yields "DISPLAY1". If the first other character is
                    // not a letter or digit, the result is empty and matches every screen.
                    for (var loop = 0; loop < LiveScreenName.Length; loop++) {
                        if (LiveScreenName[loop] == '\\' || LiveScreenName[loop] == '.') continue;

                        for (; loop < LiveScreenName.Length; loop++) {
                            if (!char.IsLetterOrDigit(LiveScreenName[loop])) break;
                            asciiName.Append(LiveScreenName[loop]);
                        }

                        break;
                    }

                    // Single throws when no screen or more than one contains the name, for example
                    // "DISPLAY1" inside "DISPLAY10"; that case falls through to the first-screen
                    // fallback.
                    return Screen.AllScreens.Single(screen => screen.DeviceName.Contains(asciiName.ToString()));
                } catch (Exception ex) {
                    // Any failure, including a stored name that cannot be decoded, falls back to
                    // the first screen instead of reaching the caller.
                    Logger.Log("Failed to get LiveScreen (" + ex.Message + ") - using first screen");
                    try {
                        return Screen.AllScreens.First();
                    } catch (Exception ex2) {
                        Logger.Log("Failed to get AllScreens.First (" + ex2.Message + ") - nasty things may happen.");
                        // Callers must handle null when no screen can be listed at all.
                        return null;
                    }
                }
            }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns></returns>
        public GeneralOptions Clone() {
            // LiveScreenName is copied through a decode and encode, so an invalid stored value
            // throws here instead of being copied.
            return new GeneralOptions {
                LiveScreenName = LiveScreenName,
                UseDefaultLocale = UseDefaultLocale,
                LocaleName = LocaleName,
                CclLicenseNumber = CclLicenseNumber,
                RecordSongUsage = RecordSongUsage,
                ShowBackgroundOnBlack = ShowBackgroundOnBlack,
                UseAccentSafeSearching = UseAccentSafeSearching,
            };
        }

        object ICloneable.Clone() {
            return Clone();
        }
        #endregion
    }
}
