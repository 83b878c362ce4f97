/*
 * Turns an update manifest XML string into a NorbeRaUpdateManifest that lists the software updates
 * newer than the running version and the Bibles available for download. ParseManifest loads the
 * text once into an XPathDocument. ReadSoftwareUpdateInfo then scans every Version element and
 * ReadBibleList every Bible element, wherever they sit in the document. A bad single record is
 * logged and skipped, but a failure to load the document makes the whole result null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using NorbeRa.BibleSupport;
using NorbeRa.Helpers;

namespace NorbeRa.UpdateManagement
{
	/// <summary>
	/// Methods for parsing update manifests.
	/// </summary>
	public class UpdateManifestParser
    {
		/// <summary>
		/// Parses the manifest.
		/// </summary>
		/// <param name="bibleManager">The Bible manager.</param>
		/// <param name="currentVersion">The current version.</param>
		/// <param name="manifestXml">The manifest XML.</param>
		/// <returns></returns>
        public static NorbeRaUpdateManifest ParseManifest(IBibleManager bibleManager, Version currentVersion, string manifestXml)
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: {0}", nameof(NorbeRaUpdateManifest));

            try
			{
				XPathDocument updateDoc = null;
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are skipped and no resolver is set, so parsing fetches no external entities
				// or documents.
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				using (StringReader reader = new StringReader(manifestXml))
				using (XmlReader xmlReader = XmlReader.Create(reader, settings))
				{
					updateDoc = new XPathDocument(xmlReader);
				}

                IList<SoftwareUpdateRecord> softwareUpdateInfo = ReadSoftwareUpdateInfo(currentVersion, updateDoc);
				List<BibleDownload> bibles = ReadBibleList(updateDoc, bibleManager);

				return new NorbeRaUpdateManifest(softwareUpdateInfo, bibles);
			}
			catch (Exception ex)
			{
				// Any exception, such as malformed XML, is logged as a warning and gives a null
				// result, so callers must check for null rather than catch.
				Logger.Log(log4net.Core.Level.Warn, @"Unable to download or read update manifest or Bible list", ex);
                return null;
			}
			finally
			{
				Logger.Log(log4net.Core.Level.Info, "LEAVE: {0}", nameof(NorbeRaUpdateManifest));
			}
		}

        #region [ Private Implementation ]

        /// <summary>
        /// Reads the software update info.
        /// </summary>
        /// <param name="currentVersion">The current version.</param>
        /// <param name="manifestDoc">The manifest document.</param>
        /// <returns></returns>
        private static IList<SoftwareUpdateRecord> ReadSoftwareUpdateInfo(Version currentVersion, XPathDocument manifestDoc)
        {
            XPathNodeIterator it = manifestDoc.CreateNavigator().Select(@"//Version");
            List<SoftwareUpdateRecord> updateRecords = new List<SoftwareUpdateRecord>();

            Version newVersion = null;
            Version requiredVersion = null;
            Version requiredOSVersion = null;
            string filename = null;
            int size = 0;
            SoftwareUpdateType updateType = SoftwareUpdateType.NoUpdate;
            DateTime updateDate = DateTime.MinValue;
            string description = string.Empty;

            foreach (XPathNavigator nav in it)
            {
                #region [ Get each version number, and if newer than the current version, details of the download ]

                // Each Version element has its own try block, so a bad value discards only that
                // record and the loop continues. A bad value can be an unparseable version string,
                // a non-integer size, an unknown update type name or a bad date.
                try
                {
                    XPathNavigator attribute = nav.Clone();
                    if (attribute.MoveToFirstAttribute())
                    {
                        // Read attributes of the Version element
                        int num_attributes = 0;
                        do
                        {
                            // Attribute names are matched case-sensitively, and attributes not
                            // listed here are ignored and not counted. "newVersion" and "version"
                            // are alternative names for the same value.
                            switch (attribute.Name)
                            {
                                case "newVersion":
                                case "version":
                                    num_attributes += 1;
                                    newVersion = new Version(attribute.Value);
                                    break;

                                case "requiredVersion":
                                    num_attributes += 1;
                                    requiredVersion = new Version(attribute.Value);
                                    break;

                                case "requiredOSVersion":
                                    num_attributes += 1;
                                    requiredOSVersion = new Version(attribute.Value);
                                    break;

                                case "filename":
                                    num_attributes += 1;
                                    filename = attribute.Value;
                                    break;

                                case "size":
                                    num_attributes += 1;
                                    size = attribute.ValueAsInt;
                                    break;

                                case "updateType":
                                    num_attributes += 1;
                                    // The update type name is matched ignoring case.
                                    updateType = (SoftwareUpdateType)Enum.Parse(typeof(SoftwareUpdateType), attribute.Value, true);
                                    break;

                                case "date":
                                    num_attributes += 1;
                                    updateDate = attribute.ValueAsDateTime;
                                    break;

                                case "description":
                                    num_attributes += 1;
                                    description = attribute.Value;
                                    break;
                            }
                        }
                        while (attribute.MoveToNextAttribute());

                        // Eight recognised attributes are expected, one for each field; with
                        // fewer, the record is logged and skipped.
                        if (num_attributes < 8)
                        {
                            // Incomplete record, continue
                            Logger.Log(log4net.Core.Level.Warn, "Missing attributes in update record");
                            continue;
                        }

                        // Check that the version is NEWER than what I current have
                        if (newVersion > currentVersion && updateType != SoftwareUpdateType.NoUpdate)
                        {
                            string updateServer = UpdateChecker.GetUpdateHost();
                            // The download link is the update host followed by the download
                            // script, with the filename as its query value.
                            SoftwareUpdateRecord updateRecord = new SoftwareUpdateRecord(newVersion, requiredVersion, requiredOSVersion, updateType, 
                                string.Format(@"{0}/dodownload.php?file={1}", updateServer, filename),
                                filename, size, updateDate, description);
                            updateRecords.Add(updateRecord);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(log4net.Core.Level.Warn, "Invalid or incomplete update record.", ex.Message);
                }

                #endregion
            }

            // When no record qualifies, the result is an empty list rather than null.
            return updateRecords;
        }

        /// <summary>
        /// Reads the Bible list.
        /// </summary>
        /// <param name="manifestDoc">The manifest document.</param>
        /// <param name="bibleManager">The Bible manager.</param>
        /// <returns></returns>
        private static List<BibleDownload> ReadBibleList(XPathDocument manifestDoc, IBibleManager bibleManager)
        {
            // Next, read the Bibles...
            List<BibleDownload> bibles = new List<BibleDownload>();

            foreach (XPathNavigator nav in manifestDoc.CreateNavigator().Select(@"//Bible"))
            {
                // A Bible element that lacks a required attribute, or has an unparseable date or
                // size, yields null and is left out.
                BibleDownload bible = BibleDownload.GetDownloadFromXPathNavigator(bibleManager, nav);
                if (bible != null)
                {
                    bibles.Add(bible);
                }
            }

            // string.CompareTo compares using the current culture, so the list is in alphabetical
            // order for the user's locale.
            bibles.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));

            return bibles;
        }

        #endregion
    }
}
