/*
 * Holds one software update entry read from the update manifest; the constructor sets every value
 * once and all properties are read-only afterward.
 */
using System;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Represents a software update item.
	/// </summary>
	public class SoftwareUpdateRecord
	{
		/// <summary>
		/// requiredVersion is stored as MinimumRequired, and downloadUrl is the full link the
		/// parser builds from the update host and filename, while filename stays the bare name.
		/// </summary>
		public SoftwareUpdateRecord(Version newVersion, Version requiredVersion, Version requiredOSVersion, 
            SoftwareUpdateType updateType, string downloadUrl, string filename, int fileLength, 
			DateTime releaseDate, string description)
		{
			UpdateType = updateType;
			NewVersion = newVersion;
			MinimumRequired = requiredVersion;
            RequiredOSVersion = requiredOSVersion;
			DownloadURL = downloadUrl;
			FileLength = fileLength;
			Filename = filename;
			ReleaseDate = releaseDate;
			Description = description;
		}

		public SoftwareUpdateType UpdateType
		{
			get;
			private set;
		}

		public Version NewVersion
		{
			get;
			private set;
		}
		
		public Version MinimumRequired
		{
			get;
			private set;
		}

        public Version RequiredOSVersion
        {
            get;
            private set;
        }

        public string DownloadURL
		{
			get;
			private set;
		}

		public int FileLength
		{
			get;
			private set;
		}

		public string Filename
		{
			get;
			private set;
		}

		public DateTime ReleaseDate
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}
	}
}
