using log4net.Core;
using System;
using NorbeRa.Configuration;
using NorbeRa.TextContent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Configuration;
using log4net;

namespace NorbeRa
{
	/// <summary>
	/// Songs and custom property names are stored together as one XML file. Each save writes a
	/// temporary file, reloads it as a check, and keeps the previous file as the last known good
	/// copy.
	/// </summary>
	[Serializable]
	public class SongDatabase
	{
		private static string m_dbLocation;

		public static string DatabaseLocation
		{
			// Falls back to the application data folder while no location has been set. Setting
			// null brings the fallback back.
			get { return m_dbLocation ?? Path.Combine(NorbeRaSystem.ApplicationDataFolder, Constants.SongDbFolder); }
			set { m_dbLocation = value; }
		}

		private bool m_useLastKnownGood = true;

		public SongDatabase()
		{
			// The setter builds the name dictionary. Every lookup depends on that dictionary, and
			// the deserializer also comes through this constructor.
			CustomPropertyNames = new List<string>();
		}

		public SongDatabase(string path) : this()
		{
			Songs = new List<Song>();
			m_songDbPath = path;
		}

		public static SongDatabase Load(bool useLastKnownGood = false)
		{
			return Load(GetDBFilename(), useLastKnownGood);
		}
	
		/// <summary>
		/// Loads the SongDatabase at the specified path.
		/// </summary>
		public static SongDatabase Load(string databasePath, bool useLastKnownGood = false)
		{
			Logger.Log(Level.Info, "ENTER: SongDatabase.Load");

			try
			{
				// Order matters here. If only the last known good file exists, it is promoted
				// first, so the live path always exists before loading.
				string lkgPath = GetLastKnownGoodDbFilename(databasePath);

				// The database file doesn't exist. See if we can recover by using the lkg file.

				if(!File.Exists(databasePath) && !File.Exists(lkgPath))
				{
					Logger.Log(Level.Info, "Database file was not found. No last known good database found. Creating new database.");
					// The new database exists only in memory until the first save.
					return new SongDatabase(databasePath);
				}

				if (!File.Exists(databasePath) && File.Exists(lkgPath))
				{
					Logger.Log(Level.Info, "Database file was not found. Promoting last known good database to live database.");
					File.Copy(lkgPath, databasePath);
				}


				// The switch happens after promotion, so a recovered live file is still left in
				// place.
				if (useLastKnownGood)
					databasePath = lkgPath;

				return DoLoadSongDatabase(databasePath, true);
			}
			catch (Exception ex)
			{
				Logger.Log(ex.Message);
				throw ex;
			}
			finally
			{
				Logger.Log(Level.Info, "LEAVE: SongDatabase.Load");
			}			
		}

		/// <summary>
		/// A song whose Items throws while being enumerated is passed to afterError, and it is
		/// deleted only if afterError returns true.
		/// </summary>
		public void OptimiseDatabase(Action<Song, double> afterSong, Func<Song, Exception, bool> afterError)
		{
			double songsParsed = 0;

			var deleteSongs = new List<Song>();

			foreach (var song in NorbeRaSystem.SongDatabase.Songs)
			{
				try
				{
					// The empty loop forces every item to be read, so an unreadable song throws
					// here.
					foreach (string item in song.Items) { }

					// The progress value uses the count before this song, so four songs report 0,
					// 25, 50 and 75.
					if(afterSong != null) afterSong(song, (int)((songsParsed / (NorbeRaSystem.SongDatabase.Songs.Count)) * 100));
				}
				catch (Exception ex)
				{
					try
					{
                        // An exception thrown by the callback is swallowed, so one bad song cannot
                        // stop the pass.
                        if (afterError != null && afterError(song, ex))
                            deleteSongs.Add(song);
					}
					catch { }
				}

				++songsParsed;
			}

			try
			{
                // Deletion waits until after the loop because removing from Songs while
                // enumerating it would throw. Each deletion saves, and the first failure skips the
                // remaining ones.
                deleteSongs.ForEach(song => NorbeRaSystem.SongDatabase.DeleteSong(song, true));
			}
			catch (Exception ex)
			{
                Logger.Log(Level.Error, "Failed to remove song from database. {0}", ex.Message);
			}
		}

		#region Custom Properties

		public List<Song> Songs { get; set; }

		#region CustomPropertyNames

		[XmlIgnore]
		public IList<string> CustomPropertyNames
		{
			// Returns a read-only copy, so callers cannot change the dictionary through it.
			get { return new List<string>(m_customPropertyNamesDict.Values).AsReadOnly(); }
			set
			{
				if (value == null) throw new ArgumentException("List must be a List<string>");

				// The old names are replaced completely. Names that differ only in case collapse
				// to the last spelling given.
				m_customPropertyNamesDict = new Dictionary<string, string>(value.Count);
				foreach (var p in value)
				    m_customPropertyNamesDict[p.ToLower()] = p;
			}
		}

		[XmlArray("CustomPropertyNames"), XmlArrayItem("Name"), Browsable(false)]
		public string[] SerializableCustomPropertyNames
		{
			get { return CustomPropertyNames.ToArray(); }
			set
			{
				// The serializer may call this setter once. The constructors go through
				// CustomPropertyNames, so they do not use up that one call.
				if (m_deserializedPropNames)
					throw new InvalidOperationException("This setter can only be used once");
				m_deserializedPropNames = true;
				CustomPropertyNames = value;
			}
		}

		#endregion

		public void AddCustomProperty(string propertyName)
		{
			lock(this)
			{
				// The save is skipped while SyncCustomProperties runs, so a load does not rewrite
				// the file once per property.
				AddCustomPropertyName(propertyName);

				if (!m_updatingDatabase)
					SaveSongsDatabase();
			}
		}

		public bool CustomPropertyExists(string propertyName)
		{
			return FindCustomPropertyName(propertyName) != null;
		}

		public event EventHandler<CustomPropertiesChangedArgs> CustomPropertiesChanged;

		#endregion

		public bool AddSong(string title, string authors, string copyright, string lyrics)
		{
			Song newSong = new Song(title, authors, copyright, lyrics);
			return AddSong(newSong);
		}

		public bool AddSong(Song newSong)
		{
			try
			{
				// Only add the song if it's not already present

				if (!Songs.Contains(newSong))
				{
					// A song that is already present, by Song's equality, is not added again. Its
					// sound track is still stored, and the method still returns true.
					Songs.Add(newSong);
					AddSongProperties(newSong);
				}
					

				// There's a sound track, so store it with the database
				Logger.Log(Level.Info, "Adding sound track for {0} to the song database.", newSong.Title);
				AddSoundTrack(newSong);
				return true;
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to add a song to the song database");
				Logger.Log(ex.ToString());
				return false;
			}
		}

		private void AddSongProperties(Song newSong)
		{
			if (newSong == null)
				return;

			// Property names are rewritten to the spelling already registered, so "key" becomes
			// "Key" if "Key" came first.
			newSong.CustomProperties.ForEach(property => property.Name = AddCustomPropertyName(property.Name));
		}

		public void RemoveSoundTrack(string soundTrackFilename)
		{
			// Any directory part of the argument is dropped, so only a file inside the store is
			// looked for.
			string filename = Path.Combine(SoundTrackStorePath, Path.GetFileName(soundTrackFilename));

			// Only delete the file if it exists
			if (File.Exists(filename))
				File.Delete(filename);
		}

		public void DeleteSong(Song song, bool saveNow)
		{
			// The database may well contain a custom property that is unused. That's okay, because we keep custom property
			// names separate from the songs in the database so that we can have custom properties declared but not added to any songs.

			if (Songs.Contains(song))
			{
				// If saving fails, the song stays removed in memory and the exception is rethrown.
				Songs.Remove(song);
				try
				{
					if(saveNow)
					    SaveSongsDatabase();
				}
				catch (Exception ex)
				{
					Logger.Log("Unable to save songs database while deleting a song");
					Logger.Log(ex.ToString());
					throw;
				}
			}
		}

		public IList<Song> FindSongsByText(string searchText, SongSearchMode searchMode)
		{
			return FindSongsByText(searchText, searchMode, null);
		}

		public IList<Song> FindSongsByText(string searchText, SongSearchMode searchMode, string searchProp)
		{
			// The search text must not be null. Matches receives it lowercased and trimmed.
			string lowSearchText = searchText.ToLower().Trim();
			IEnumerable<Song> foundSongs = null;

			foundSongs = Songs.Where(song => song.Matches(lowSearchText, searchMode, searchProp));

			if (foundSongs == null)
				return new List<Song>();

			return foundSongs.ToList();
		}

		public Song FindSongByID(Guid id)
		{
			IEnumerable<Song> matches = Songs.Where(song => song.UniqueId == id);

			if (matches != null && matches.Count() > 0)
				return matches.First();
			else
				return null;
		}

		public void RemoveProperty(string propertyName)
		{
			if (String.IsNullOrEmpty(propertyName))
				return;

			try
			{
				// Do a case insensitive lookup in the list of custom property names

				var safeName = FindCustomPropertyName(propertyName);
				if (safeName != null)
				{
					// Keys are lowercase, while safeName keeps the registered spelling.
					m_customPropertyNamesDict.Remove(safeName.ToLower());

					// Remove the property from any songs that use it. That's not nice, but
					// we don't have a choice.

					foreach (var song in Songs)
						song.CustomProperties.RemoveAll(property => property.Name.ToLower() == safeName.ToLower());

					// The changed event fires only when the name existed and the save succeeded.
					SaveSongsDatabase();

					if (CustomPropertiesChanged != null)
						CustomPropertiesChanged(this, new CustomPropertiesChangedArgs());
				}
				

			}
			catch (Exception ex)
			{
				Logger.Log("Failed to remove songs with the property '{0}' from the database", propertyName);
				Logger.Log(ex.ToString());
				throw;
			}


		}

		[XmlIgnore]
		public List<string> SoundTrackStoreEntries
		{
			get
			{
				// File names only, with no directory. The store folder is created if it is
				// missing.
				string[] files = Directory.GetFiles(SoundTrackStorePath);
				List<string> list = new List<string>();

				foreach (string file in files)
					list.Add(Path.GetFileName(file));

				return list;
			}
		}

		public static string GetDBFilename()
		{
			// An app setting overrides the default location.
			if(ConfigurationManager.AppSettings[Constants.SongDbAppSetting] != null)
			    return ConfigurationManager.AppSettings[Constants.SongDbAppSetting].ToString();

			return Path.Combine(DatabaseLocation, Constants.SongDbFilename);
		}

		public static string GetLastKnownGoodDbFilename(string databasePath)
		{
			// The suffix is appended to the bare file name, and the extension is then forced to
			// "sdb", in the same folder as the database.
			string databaseNameOnly = Path.GetFileNameWithoutExtension(databasePath) + Constants.SongDbFilenameLastKnownGoodDb;

			return Path.Combine(Path.GetDirectoryName(databasePath), Path.ChangeExtension(databaseNameOnly, "sdb"));
		}

		public void SaveSongsDatabase()
		{
			try
			{
				// Songs is replaced by a copy sorted by title, so the saved file is always in
				// title order.
				List<Song> tmpSongs = new List<Song>();

				foreach (Song song in from s in Songs orderby s.Title select s)
				{
					tmpSongs.Add(song);
				}

				// Save the sorted list
				Songs = tmpSongs;

				// These are part of the group of files that get saved.

				string databasePath = m_songDbPath ?? GetDBFilename();
				// A database that was not loaded from a path falls back to the configured
				// filename.
				string tempDbPath = databasePath + ".tmp";
				string lastKnownGoodPath = GetLastKnownGoodDbFilename(databasePath);

				if(Directory.Exists(Path.GetDirectoryName(databasePath)) == false)
				    Directory.CreateDirectory(Path.GetDirectoryName(databasePath));

				// Clears a temporary file left by an earlier failed save. A failure here is
				// ignored because FileMode.Create overwrites the file anyway.
				CleanupTemporaryDbFiles(tempDbPath);


				// Save the database to a temporary filename, then reload it to make sure it
				// actually works. If it doesn't, we will be left with the old good version.

				SaveAndReloadDatabase(tempDbPath);
				
				// Okay, that worked. The temporary database is good, so let's now put it live.

				if(File.Exists(databasePath))
				{
					// Get the last known good database out of the way first. We want to keep two
					// good copies at all times.

					File.Delete(lastKnownGoodPath);
					// File.Move fails if the destination exists, so the old copy is deleted first.
					// Deleting a missing file does not throw.
					File.Move(databasePath, lastKnownGoodPath);
				}

				// Between the two moves there is no live file. Load recovers from that state by
				// promoting the last known good copy.
				File.Move(tempDbPath, databasePath);
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to save the songs database");
				Logger.Log(ex.ToString());
				throw new NorbeRaException("Failed to save the song database.", ex);
			}
			
		}

		/// <summary>
		/// verifyProperties is false for the save check, so reloading the temporary file does not
		/// add properties.
		/// </summary>
		private static SongDatabase DoLoadSongDatabase(string path, bool verifyProperties)
		{
			SongDatabase songDB = null;
			Logger.Log(Level.Info, "Loading song database from '{0}'", path);

			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(SongDatabase));

				// Load the existing database. 
				using (FileStream fileStream = new FileStream(path, FileMode.Open))
				{
					songDB = (SongDatabase)serializer.Deserialize(fileStream);
				}

				// The path is a private field and is not serialised, so it is restored after
				// loading.
				songDB.m_songDbPath = path;


				Logger.Log(Level.Info, "Found {0} songs in the database.", songDB.Songs.Count);

				if (verifyProperties)
				{
					Logger.Log(Level.Info, "Synchronising custom property records.", songDB.Songs.Count);
					songDB.SyncCustomProperties();
					Logger.Log(Level.Info, "Synchronised custom property records.", songDB.Songs.Count);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(Level.Error, "Error loading the song database '{0}'", ex.Message);
				bool invalidXML = false;

				Exception recurse = ex;

				while (recurse != null)
				{
					Logger.Log(Level.Error, "SongDatabase error", recurse);

					// The first XmlException in the inner chain becomes the inner exception of the
					// invalid XML error.
					if (recurse is XmlException)
					{
						invalidXML = true;
						break;
					}

					recurse = recurse.InnerException;
				}

				if (invalidXML)
					throw new NorbeRaException(NorbeRa.Properties.Resources.UnableToLoadSongDBInvalidXML, recurse);
				else
					throw new NorbeRaException("NorbeRa was unable to load the song database.", ex);
			}

			return songDB;
		}

		private void SaveAndReloadDatabase(string databasePath)
		{
			// The reloaded copy is discarded. Only the fact that it loads without throwing
			// matters.
			XmlSerializer serializer = new XmlSerializer(typeof(SongDatabase));

			var writerSettings = new XmlWriterSettings
			{
				CheckCharacters = false, // Some songs have unicode invalid characters in them that we don't care about.
				Encoding = System.Text.Encoding.UTF8
			};

			// Write out the database to the temporary file
			using (var fileStream = new FileStream(databasePath, FileMode.Create))
			{
				using (var xmlWriter = XmlWriter.Create(fileStream, writerSettings))
				{
				    serializer.Serialize(xmlWriter, this);
				}
			}

			try
			{
				// Reload the temporary database. If it throws, there's something wrong.
				DoLoadSongDatabase(databasePath, false);

				// Looks good.
			} catch (Exception ex) {
				Logger.Log("The saved song database could not be loaded.");
				throw new NorbeRaException("Database reload check failed.", ex);
			}
		}

		private static bool CleanupTemporaryDbFiles(string tempDbPath)
		{
			// Delete the temporary file

			try
			{
				if (File.Exists(tempDbPath))
                    File.Delete(tempDbPath);

                return true;
			}
			catch
			{
			    return false; // But who cares.
			}
		}

		#region Private Stuff

		/// <summary>
		/// Adds a custom property name to the database. The application will be aware of this property as it composes songs.
		/// </summary>
		/// <param name="propertyName">The name to record.</param>
		private string AddCustomPropertyName(string propertyName)
		{
			// Returns the registered spelling. The changed event fires only when the name is new.
			string propName = FindCustomPropertyName(propertyName);
			if (propName == null)
			{
				propName = propertyName;
				m_customPropertyNamesDict[propertyName.ToLower()] = propertyName;

				if (CustomPropertiesChanged != null)
					CustomPropertiesChanged(this, new CustomPropertiesChangedArgs());
			}

			return propName;
		}

		/// <summary>
		/// Finds a custom property name in the database. Search is case insensitive.
		/// </summary>
		/// <param name="propertyName">String being searched for.</param>
		/// <returns>If property was found, the property name (with the exact same capitalisation as the one defined inside the database); otherwise null.</returns>
		private string FindCustomPropertyName(string propertyName)
		{
			// Matching is on ToLower(). A null name throws.
			if (m_customPropertyNamesDict.ContainsKey(propertyName.ToLower()))
				return m_customPropertyNamesDict[propertyName.ToLower()];

			return null;
		}

		/// <summary>
		/// Makes sure that every property defined in songs is reflected in the CustomPropertyNames
		/// list in the database.
		/// </summary>
		private void SyncCustomProperties()
		{
			// If we don't do this, the UpdateDatabase() will end up being called one 
			// time per song, which is very slow (since it re-serialises the whole songs database each time).

			try
			{
				// Cleared in finally, so a throwing property does not leave saves switched off.
				// Nothing is saved at the end.
				m_updatingDatabase = true;

				Songs.ForEach(song => song.CustomProperties.ForEach(property => AddCustomProperty(property.Name)));
			}
			finally
			{
				m_updatingDatabase = false;
			}
		}

		/// <summary>
		/// Adds the specified sound track into the sound track store.
		/// </summary>
		/// <param name="song">The song to add.</param>
		private void AddSoundTrack(Song song)
		{
			// A rooted name is copied into the store. A relative name is taken to be a file
			// already in the store.
			if (String.IsNullOrEmpty(song.StoreSoundTrackFileName))
				return;

			// A rooted path must point to an existing file
			if (Path.IsPathRooted(song.StoreSoundTrackFileName) && File.Exists(song.StoreSoundTrackFileName) == false)
				throw new FileNotFoundException("The sound track file does not exist.", song.StoreSoundTrackFileName);

			string trackFile = Path.GetFileName(song.StoreSoundTrackFileName);

			// We're getting a filename... this means there's a file we can load, so go ahead and do that
			try
			{
				// Then copy our forgien sound file into the store
				string storeTrackFile = Path.Combine(SoundTrackStorePath, trackFile);

				// Make sure the store file exists
				if (!Directory.Exists(SoundTrackStorePath))
					Directory.CreateDirectory(SoundTrackStorePath);

				// Copy only if the supplied file was a rooted file, otherwise it's probably going to
				// be a file that already exists in the store.

				if (Path.IsPathRooted(song.StoreSoundTrackFileName) && Path.GetFullPath(song.StoreSoundTrackFileName) != Path.GetFullPath(storeTrackFile))
				{
					if (File.Exists(storeTrackFile) == true)
						Logger.Log(Level.Warn, "A sound track file in the database called {0} will be replaced.", trackFile);

					// A store file with the same name is overwritten.
					File.Copy(song.StoreSoundTrackFileName, storeTrackFile, true);
				}

				// Put the result into the song
				song.StoreSoundTrackFileName = storeTrackFile;

			}
			catch (Exception ex)
			{
				// The original exception survives only as text in this message.
				string msg = string.Format("Unable to store sound track file. {0}. {1}", trackFile, ex.Message);
				Logger.Log(Level.Error, msg);
				throw new NorbeRaException(msg);
			}
		}

		/// <summary>
		/// Depends on m_songDbPath, which is set by the path constructor or by loading. The folder
		/// is created on every access if it is missing.
		/// </summary>
		private string SoundTrackStorePath
		{
			get
			{
				// Store next to songs db
				string soundTrackStorePath = Path.Combine(Path.GetDirectoryName(m_songDbPath), Constants.SoundTrackFolderName);

				if (!Directory.Exists(soundTrackStorePath))
					Directory.CreateDirectory(soundTrackStorePath);

				return soundTrackStorePath;
			}
		}

		// Stupid XmlSerializer requires a publically settable CustomPropertyNames.
		private bool m_deserializedPropNames;
		private string m_songDbPath;
		private bool m_updatingDatabase;
		//Dictionary with Key = Custom Property Name to LOWER, Value = Custom Property
		Dictionary<string, string> m_customPropertyNamesDict;
		#endregion
	}
}
