using System;
using System.Diagnostics;
using System.Xml.XPath;
using NorbeRa.BibleSupport;
using NorbeRa.Helpers;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Represents a Bible which can be downloaded and optionally installed.
	/// </summary>
	public sealed class BibleDownload
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BibleDownload"/> class.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="date">The date.</param>
		/// <param name="filename">The filename.</param>
		/// <param name="name">The name.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="copyrightUrl">The copyright URL.</param>
		/// <param name="size">The size.</param>
		/// <param name="alreadyInstalled">if set to <c>true</c> [already installed].</param>
		private BibleDownload(Version version, DateTime date, string filename, string name, string displayName, string copyrightUrl, int size, 
            bool alreadyInstalled, bool newVersion, string currentFilename)
		{
			// The constructor is private, so instances come only from
			// GetDownloadFromXPathNavigator and always carry the required manifest attributes.
			Version = version;
			Date = date;
			Filename = filename;
			Name = name;
			DisplayName = displayName;
			CopyrightUrl = copyrightUrl;
			Size = size;
			AlreadyInstalled = alreadyInstalled;
            NewVersion = newVersion;
            CurrentFilename = currentFilename;
        }

        /// <summary>
        /// Gets the bible information from XPath navigator.
        /// </summary>
        /// <param name="bibleManager">Bible manager (used to check whether or not bible already exists).</param>
        /// <param name="nav">The nav.</param>
        /// <returns></returns>
        public static BibleDownload GetDownloadFromXPathNavigator(IBibleManager bibleManager, XPathNavigator nav)
		{
            #region [ Read metadata ]

            // Any missing required attribute, or an unparsable date or size, returns null so the
            // caller can skip this entry.
            string attribute;
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "version", out attribute))
				return null;
			// Unlike the checks around it, a malformed version string throws here instead of
			// returning null, and the exception leaves this method.
			Version version = new Version(attribute);
            
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "date", out attribute))
				return null;
			System.DateTime date;
			// The invariant culture keeps date parsing independent of the user's locale.
			if (!DateTime.TryParse(attribute, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
				return null;

			string filename;
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "filename", out filename))
				return null;

			string bibleName;
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "name", out bibleName))
				return null;

			string displayName;
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "displayName", out displayName))
				return null;

			string copyrightUrl;
			XPathNavigatorHelpers.GetAttributeValue(nav, "copyrightUrl", out copyrightUrl);

			string sizeStr;
			if (!XPathNavigatorHelpers.GetAttributeValue(nav, "size", out sizeStr))
				return null;

			int size;
			// A non-numeric size, or one too large for an int, rejects the entry.
			if (!int.TryParse(sizeStr, out size))
				return null;

			#endregion

            IBible bible;
            bool newVersion;         // true if installed bible is older version
            string currentFilename;  // current bible filename (usually same as download but not necessarily). May not be matched.

			// The returned IBible is not used here; only the installed flag, the version flag and
			// the current filename are kept.
			bool alreadyInstalled = bibleManager.IsBibleInstalled(filename, out bible, out newVersion, out currentFilename);

            // NewVersion is forced to false when the Bible is not installed, whatever the manager
            // reported.
            return new BibleDownload(version, date, filename, bibleName, displayName, copyrightUrl, size, 
                alreadyInstalled, alreadyInstalled & newVersion, currentFilename);
		}

        /// <summary>
        /// Gets the version of bible.
        /// </summary>
        /// <value>The version.</value>
        public Version Version
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the built date of bible.
		/// </summary>
		/// <value>The date.</value>
		public DateTime Date
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the specified bible is already installed.
		/// </summary>
		/// <value><c>true</c> if [already installed]; otherwise, <c>false</c>.</value>
		public bool AlreadyInstalled
		{
			// This is the only property writable from outside; changing it does not update
			// NewVersion or CurrentFilename.
			get;
			set;
		}

        /// <summary>
        /// Gets if the specified bible is already installed but is older.
        /// </summary>
        /// <value><c>true</c> if [new version]; otherwise, <c>false</c>.</value>
        public bool NewVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets some information about the version of the bible currently installed.
        /// Typically this is the bible filename (but refers to whatever's stored in the .bble
        /// file as the filename).
        /// </summary>
        /// <value>The filename of the current install, or empty if no current install.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string CurrentFilename
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>The filename.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string Filename
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the Bible name.
		/// </summary>
		/// <value>The name.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string DisplayName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the copyright URL.
		/// </summary>
		/// <value>The copyright URL.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string CopyrightUrl
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the download size in bytes.
		/// </summary>
		/// <value>The size.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int Size
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the URI from which the Bible can be downloaded from.
		/// </summary>
		/// <value>The URI.</value>
		public string Uri
		{
			get
			{
                // Recomputed on each read, so it follows the current update host and Filename.
                return string.Format("{0}/dodownload.php?file=downloads/bibles/{1}", UpdateChecker.GetUpdateHost(), Filename);
			}
		}
	}
}
