using System.Collections.Generic;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Represents details of a NorbeRa update.
	/// </summary>
	public class NorbeRaUpdateManifest
	{
		public NorbeRaUpdateManifest(IList<SoftwareUpdateRecord> updateRecords, IList<BibleDownload> bibleDownloads)
		{
			SoftwareUpdateRecords = updateRecords;
			// Both lists are kept by reference, not copied; ParseManifest passes non-null lists
			// for both.
			BibleDownloads = bibleDownloads;
		}

		/// <summary>
		/// Gets the details of each of the software updates contained by this update manifest.
		/// </summary>
		/// <value>The software update records.</value>
		public IList<SoftwareUpdateRecord> SoftwareUpdateRecords
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether [software updates available].
		/// </summary>
		/// <value><c>true</c> if [software updates available]; otherwise, <c>false</c>.</value>
		public bool SoftwareUpdatesAvailable
		{
			get
			{
				// A null list is treated the same as an empty one, meaning no software updates.
				return SoftwareUpdateRecords != null && SoftwareUpdateRecords.Count > 0;
			}
		}

		/// <summary>
		/// Gets the details of the Bibles that are available for download.
		/// </summary>
		/// <value>The bible downloads.</value>
		public IList<BibleDownload> BibleDownloads
		{
			get;
			private set;
		}
	}
}
