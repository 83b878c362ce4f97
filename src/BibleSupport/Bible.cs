using System;
using System.Xml.XPath;
using NorbeRa.Licensing;
using System.Collections.Generic;
using System.IO;

namespace NorbeRa.BibleSupport
{
    /// <summary>
    /// Provides access to verses from a Bible.
    /// </summary>
    public sealed class Bible : IBible
	{
		/// <summary>
		/// XPathDocument reads the whole stream into memory, so verses can still be queried after
		/// the stream is closed.
		/// </summary>
		private XPathDocument	m_xpathBibleDoc = null;
		private XPathNavigator	m_xpathBibleNav = null;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Bible"/> class.
		/// </summary>
		/// <param name="path">The path to the XML file containing the Bible's content.</param>
		public Bible(string path, IBibleManager bibleManager)
		{
			Initialise(path, bibleManager);
		}

        /// <summary>
        /// Get the Bible Version from the bible filename
        /// <example>
        /// Bible file typically has format Name-Major-Minor-PatchLevel e.g KJV-1-0-0
        /// </example>
        /// </summary>
        /// <param name="filename">Filename for the bible</param>
        /// <returns>A version nomenclature for this bible</returns>
        public static Version GetBibleVersionFromFilename(string filename)
        {
            Version version = new Version(0, 0, 0, 0);
            try
            {
                if (filename.Contains("-"))
                {
                    // Example: "KJV-1-0-0.xml" gives stem "KJV-1-0-0" and first dash at index 3.
                    // Substring(4) is "1-0-0", which becomes "1.0.0". Expects a bare file name,
                    // because the dash is found in filename but cut from the extension-less name.
                    version = new Version(Path.GetFileNameWithoutExtension(filename).Substring(filename.IndexOf("-") + 1).Replace("-", "."));
                }
            }
            catch
            {
                // Left at 0.0.0.0 if parsing fails
            }

            return version;
        }

        /// <summary>
        /// Gets the name of the Bible.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the display name of the Bible.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the copyright statement for the Bible.
        /// </summary>
        public string CopyrightRTF { get; private set; }

        /// <summary>
        /// Gets the version for the Bible.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets the filename for the Bible.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Populates a reference with all of its verses.
        /// </summary>
        public void PopulateScriptureReference(ScriptureReference reference)
		{
			// Walks from the start verse to the end verse inclusive, crossing chapter and book
			// boundaries.
			BibleBook book = reference.StartBook;
			int chapter = reference.StartChapter;
			int verse = reference.StartVerse;
			List<ScriptureVerse> verses = new List<ScriptureVerse>();

			do
			{
				// Books before the end book are read to their final chapter.
				int last_chapter = (book == reference.EndBook) ? reference.EndChapter
															   : book.Chapters;

				while (chapter <= last_chapter)
				{
					// Verses holds one count per chapter, indexed from zero, hence chapter - 1.
					int last_verse = (book == reference.EndBook && chapter == reference.EndChapter) ? reference.EndVerse
																									: book.Verses[chapter - 1];

					while (verse <= last_verse)
					{
						// A verse missing from the XML is added with empty text rather than
						// skipped.
						verses.Add(new ScriptureVerse(book.Name, chapter, verse, GetVerse(book.NeutralName, chapter, verse)));
						verse++;
					}
					chapter++;
					// Only the first chapter starts at StartVerse; every later one starts at 1.
					verse = 1;
				}
				// Likewise, only the first book starts at StartChapter.
				chapter = 1;

				book = BibleBook.NextBook(book);
			} while (book != BibleBook.NextBook(reference.EndBook));

			reference.SetVerses(this, verses);
		}

		/// <summary>
		/// Gets a string that represents the current verse.
		/// </summary>
		/// <returns>
		/// A string that represents the current verse.
		/// </returns>
		public override string ToString()
		{
            return String.Format("{0} ({1})", DisplayName, Name);
		}

		#region Helper methods

		private void Initialise(string path, IBibleManager bibleManager)
		{
            Stream xmlStream = null;
			try
			{
                // The zip check comes first and matches any extension containing "zip"; "esb" is
                // tested only if that fails.
                if (Path.GetExtension(path).ToLower().Contains("zip"))
                {
                    // Load ONLY the first .XML file extracted out of path
                    xmlStream = LoadBibleFromUnencryptedZipFile(path);
                }
                else 
                    if (Path.GetExtension(path).ToLower().Contains("esb")) // Encrypted Scripture Binary
				{
                    // This Bible looks to be licensed (Encrypted)
                    // See if there is a suitable license.
                    IProtectedBible protectedBible = null;
                    // Go through each license to see if there's one for this bible
                    foreach (string licenseKey in LicenseManager.FeatureLicenses)
                    {
                        // ... to see if there is a matching protected bible configured
                        foreach (IProtectedBible b in BibleManager.ProtectedBibleDefinitions)
                        {
                            // If several definitions match a licence, the last one found is used.
                            if (licenseKey.Equals(b.LicenseId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                protectedBible = b;
                            }
                        }
                    }

                    if (protectedBible == null)
                    {
                        Logger.Log(log4net.Core.Level.Warn, "No license key was found for the Bible in {0}", Path.GetFileName(path));
                        // Thrown as InvalidBibleFileException so the catch below rethrows it
                        // without wrapping.
                        throw new InvalidBibleFileException("No license key was found for the Bible in '{0}'.", Path.GetFileName(path));
                    }
                    // Decrypt clear-text into memory before loading into XPath.
                    xmlStream = protectedBible.Decrypt(path);
                }
                else
                {
                    // path extension was xml (or similar) - just open the file to load as XPath
                    Logger.Log("Loading Bible from XML file");
                    xmlStream = File.Open(path, FileMode.Open, FileAccess.Read);
                }

				// Zip extraction leaves a MemoryStream positioned at its end, and XPathDocument
				// reads from the current position.
				xmlStream.Seek(0, SeekOrigin.Begin); // Make sure at start of file before loading XPath
				m_xpathBibleDoc = new XPathDocument(xmlStream);
				m_xpathBibleNav = m_xpathBibleDoc.CreateNavigator();

				XPathNavigator nav = m_xpathBibleNav.SelectSingleNode("/bible/@name");
				if (nav != null)
				{
					Name = nav.Value;
				}
				else
				{
					Logger.Log(log4net.Core.Level.Error, "Failed to find name of bible at '{0}'", path);
					throw new NorbeRaException(String.Format("Invalid bible format found in {0}.", Path.GetFileName(path)));
				}

				nav = m_xpathBibleNav.SelectSingleNode("/bible/@displayName");
				if (nav != null)
				{
					DisplayName = nav.Value;
				}
				else
				{
					Logger.Log(log4net.Core.Level.Error, "Failed to find display name of bible at '{0}'", path);
					throw new NorbeRaException(String.Format("Invalid bible format found in {0}.", Path.GetFileName(path)));
				}

				nav = m_xpathBibleNav.SelectSingleNode("//copyright");
				if (nav != null)
				{
					CopyrightRTF = nav.InnerXml.Trim();
				}
				else
				{
					Logger.Log(log4net.Core.Level.Warn, "Failed to find copyright of bible at '{0}'", path);
				}

                Filename = Path.GetFileName(path); // Used when locating user-preferred bible

                // This version is determined by the Filename, not the version descriptor. This is because the 
                // version number is needed before even reading in the file, and secondly, the version descriptor cannot be trusted.
                Version = GetBibleVersionFromFilename(this.Filename);

			}

			catch (InvalidBibleFileException)
			{
				// Keeps the licence and zip messages as they are; every other failure is wrapped
				// with the file name.
				throw;
			}
			catch (Exception ex)
			{
				throw new InvalidBibleFileException("Unable to load a Bible from '{0}'.\r\n{1}",
                    Path.GetFileName(path), ex.Message);
			}
			finally
			{
				// Closed on success and failure alike; the loaded document no longer needs it.
				if (xmlStream != null)
				{
					xmlStream.Close();
				}
			}
		}

        /// <summary>
        /// Decompress an unencrypted packaged file and load its first XML file into a Memory Stream
        /// </summary>
        /// <param name="path">Filename of the file to load</param>
        private static Stream LoadBibleFromUnencryptedZipFile(string path)
        {
            Logger.Log("Loading Bible from ZIP file");

            // Use a memory stream as the contents of the XML file within the zip file could be quite big and run from a CDRom
            Stream xmlStream = new MemoryStream();

            using (Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile(path))
            {
                // Assumption: extract & load in the FIRST XML file entry
                var xmlEntries = zipFile.SelectEntries("*.xml");
                var entry = xmlEntries.GetEnumerator();
                // Only the first entry matching *.xml is used; any others are ignored.
                if (!entry.MoveNext() || entry.Current == null)
                {
                    throw new InvalidBibleFileException("'{0}' does not contain a valid Bible", Path.GetFileName(path));
                }

                // Can extract the file direct to the memory stream
                entry.Current.Extract(xmlStream);
            }

            return xmlStream;
		}

		private string GetVerse(string book, int chapter, int verse)
		{
			// Chapter and verse are compared as attribute text, so '1' matches number="1" but not
			// "01".
			string XPathExpression = string.Format("/bible/book[@name='{0}']/chapter[@number='{1}']/verse[@number='{2}']",
				book, chapter, verse);

			XPathNavigator navVerse = m_xpathBibleNav.SelectSingleNode(XPathExpression);
			if (navVerse == null)
				return string.Empty;

			return navVerse.Value.Trim();
		}
		#endregion
	}
}
