/*
 * Shared names for files, folders, registry keys and values, and XML elements and attributes used
 * across the program. Most are compile-time constants, but MonthlySongUsageReportFilename is a
 * static field that holds a composite format string.
 */
namespace NorbeRa
{
    public static class Constants
    {
        public const string NorbeRa = "NorbeRa";
        public const string SongDbFolder = "Songs";
        public const string SongDbFilename = "NorbeRa.sdb";
        /// <summary>
        /// Unlike SongDbFilename, this holds only a suffix and not a whole filename.
        /// </summary>
        public const string SongDbFilenameLastKnownGoodDb = "-LastKnownGood";
        public const string SongDbExtn = ".sdb";
        public const string BiblesPath = "Bibles";
        public const string SerialisedSongExtn = ".sws";
        public const string OptionsFile = "NorbeRa.opt";
        public const string AlertsFile = "Alerts.lst";
        public const string PluginsDirectory = "Plugins";
        /// <summary>
        /// Concatenated at compile time into a path one level below Software. PluginLoader opens it
        /// under HKEY_LOCAL_MACHINE and reads AppInstallPathKey from it.
        /// </summary>
        public const string AppRegKey = @"Software\" + Constants.NorbeRa;
        public const string AppInstallPathKey = @"InstallPath";
        public const string LicenseUserIDKey = @"UserId";
        public const string LicenseSerialNumberKey = @"SerialNumber";
        public const string LicenseKeyKey = @"Key";
        public const string InstallDateRegKey = @"InstallDate";
        public const string FeatureLicensesRegistryValue = @"FeatureLicenses";
        /// <summary>
        /// A wildcard that matches every name produced by MonthlySongUsageReportFilename, because
        /// the format there fills the part this pattern leaves as an asterisk.
        /// </summary>
        public const string MonthlySongUsageReportMask = @"*-SWSongUsage.dat";
        public const string SongUsageReportFilename = @"SWUsageReport.csv";
        public const string SongUsageDataDirectory = @"SongUsage";
        /// <summary>
        /// A composite format string: {0} takes a name that is placed between Known and Items,
        /// which gives a .lst filename.
        /// </summary>
        public const string MultimediaListFileTemplate = @"Known{0}Items.lst";
        /// <summary>
        /// Formats a DateTime argument as a two-digit month and then a four-digit year before the
        /// fixed suffix, so each month gets its own file.
        /// </summary>
        public static string MonthlySongUsageReportFilename = @"{0:MMyyyy}-SWSongUsage.dat";
        public const string SongListColumnSelection = @"SongListColumns";
        public const string SongColumnSelection = @"SongColumnSelection";
        public const string SongColumnWidths = @"SongColumnWidths";
        public const string SongDbAppSetting = @"SongDbFilename";
        public const string SongSearchOptionsRegValue = @"SongSearchOptions";
        public const string BibleSelectionOptionsRegValue = @"BibleSelectionOptions";
        public const string HideDisplayWarningFlagRegValue = @"HideDisplayWarning";
        public const string CachedBackgroundKey = @"CachedBackground";
        public const string VerseText = @"<verse>";
        public const string ChorusText = @"<chorus>";
        /// <summary>
        /// Holds the extension without the leading dot, unlike SongDbExtn and SerialisedSongExtn.
        /// </summary>
        public const string EncryptedBibleExtension = @"esb";
        public const string ScheduleRootXmlElt = @"Schedule";
        public const string ScheduleItemXmlElt = @"Item";
        public const string ScheduleItemClassXmlElt = @"Class";
        public const string ScheduleItemValueXmlElt = @"Value";
        public const string AutoUpdateNameAttr = @"name";
        public const string AutoUpdateModeAttr = @"mode";
        public const string AutoUpdateIntervalAttr = @"interval";
        public const string SlideshowEltName = @"slideshow";
        public const string SlideshowPathEltName = @"path";
        public const string PowerPointEltName = @"powerpoint";
        /// <summary>
        /// Has the same value as SlideshowPathEltName.
        /// </summary>
        public const string PowerPointPathEltName = @"path";
        public const string SoundTrackFolderName = "SoundTracks";
        /// <summary>
        /// Registry subkey paths for the installation roots of several releases, newest first. Each
        /// one has a WoW6432Node twin, the place where the keys of 32-bit software appear in the
        /// 64-bit registry view. The two newest point at a product-specific subkey, while the rest
        /// point at a Common subkey.
        /// </summary>
        public const string Office16InstallRootKey = @"SOFTWARE\Microsoft\Office\16.0\PowerPoint\InstallRoot";
        public const string Office16Wow64InstallRootKey = @"SOFTWARE\WoW6432Node\Microsoft\Office\16.0\PowerPoint\InstallRoot";
        public const string Office15InstallRootKey = @"SOFTWARE\Microsoft\Office\15.0\Common\InstallRoot";
        public const string Office15Wow64InstallRootKey = @"SOFTWARE\WoW6432Node\Microsoft\Office\15.0\Common\InstallRoot";
        public const string Office14InstallRootKey = @"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot";
        public const string Office14Wow64InstallRootKey = @"SOFTWARE\WoW6432Node\Microsoft\Office\14.0\Common\InstallRoot";
        public const string Office12InstallRootKey = @"SOFTWARE\Microsoft\Office\12.0\Common\InstallRoot";
        public const string Office12Wow64InstallRootKey = @"SOFTWARE\WoW6432Node\Microsoft\Office\12.0\Common\InstallRoot";
        public const string Office11InstallRootKey = @"SOFTWARE\Microsoft\Office\11.0\Common\InstallRoot";
        public const string Office11WoW641InstallRootKey = @"SOFTWARE\WoW6432Node\Microsoft\Office\11.0\Common\InstallRoot";
    }
}
