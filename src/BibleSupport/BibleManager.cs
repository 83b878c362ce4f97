/*
 * Keeps the in-memory list of installed Bibles and copies Bible files into and out of a folder
 * under the common application data directory. The constructor loads each file it can open as a
 * Bible, first from Constants.BiblesPath and then from that folder, skips any whose display name
 * and version match one already loaded, and sorts the list by display name. Installing a file or a
 * download checks the list by name and version, copies the file into the folder, builds a Bible
 * from the copy and replaces an older entry; uninstalling deletes the folder copy and drops the
 * entry. Protected Bible definitions live in a static list shared by all instances.
 */
namespace NorbeRa.BibleSupport
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using log4net.Core;

	using NorbeRa.UpdateManagement;

	#region BibleManager

	/// <summary>BibleManager</summary>
	internal sealed class BibleManager : IBibleManager
	{
		#region Constructors

		public BibleManager()
		{
			this.Initialise();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Returns the list as a new array, so callers can't add or remove installed entries
		/// through it; the IBible objects themselves are shared.
		/// </summary>
		public IBible[] InstalledBibles => m_installedBibles.ToArray();

		/// <summary>
		/// This is null until AddProtectedBibleDefinition is first called, because the backing
		/// field has no initializer; the live list is returned, not a copy.
		/// </summary>
		public static List<IProtectedBible> ProtectedBibleDefinitions => s_protectedBibleDefinitions;

		#endregion Properties

		#region Methods

		#region Public Methods

		/// <summary>
		/// Installs from a local path; passing a null download makes DoInstallBible take the name
		/// and version from the file name.
		/// </summary>
		public bool InstallBible(string biblePath, out IBible bible, out string reason)
		{
			Logger.Log(Level.Info, "ENTER: InstallBible. {0}", biblePath);
			try
			{
				return this.DoInstallBible(null, biblePath, out bible, out reason);
			}
			finally
			{
				Logger.Log(Level.Info, "LEAVE: InstallBible.");
			}
		}

		/// <summary>
		/// The download is dereferenced for logging before any check, so it must not be null here.
		/// </summary>
		public bool InstallBible(BibleDownload download, string downloadedFilePath, out IBible bible, out string reason)
		{
			Logger.Log(Level.Info, "ENTER: InstallBible. {0}", download.DisplayName);
			try
			{
				return this.DoInstallBible(download, downloadedFilePath, out bible, out reason);
			}
			finally
			{
				Logger.Log(Level.Info, "LEAVE: InstallBible. {0}", download.DisplayName);
			}
		}

		public bool UninstallBible(IBible bible)
		{
			if (bible == null)
			{
				Logger.Log(Level.Error, "UninstallBible called with null bible");
				return false;
			}

			Logger.Log(Level.Info, "ENTER: InstallBible. {0}", bible.DisplayName);

			// Membership uses List.Contains, so the same object, or one equal to it by Equals,
			// must already be in the list.
			if (!this.m_installedBibles.Contains(bible))
			{
				Logger.Log(Level.Warn, "{0} is not installed", bible.DisplayName);
				return false;
			}

			// Only the copy in the user folder is deleted, found by file name alone; a Bible
			// loaded from Constants.BiblesPath has no copy there, so the method returns false and
			// leaves it listed.
			string fullName = Path.Combine(GetUserBiblePath(), Path.GetFileName(bible.Filename));

			if (File.Exists(fullName))
			{
				try
				{
					Logger.Log(Level.Info, "Removing {0} from {1}", bible.DisplayName, fullName);
					File.Delete(fullName);
					// The entry is removed only after the delete succeeds; a failed delete is
					// logged, the entry stays listed and the method returns false.
					this.m_installedBibles.Remove(bible);
					return true;
				}
				catch (Exception e)
				{
					Logger.Log(Level.Error, "Error removing {0}. {1}", bible.DisplayName, e.Message);
				}
			}

			return false;
		}

		/// <summary>
		/// Creates the shared list on first use and ignores a definition already present, so
		/// registering the same object twice adds it once.
		/// </summary>
		public static void AddProtectedBibleDefinition(IProtectedBible bible)
		{
			if (s_protectedBibleDefinitions == null)
			{
				s_protectedBibleDefinitions = new List<IProtectedBible>();
			}

			if (!s_protectedBibleDefinitions.Contains(bible))
			{
				s_protectedBibleDefinitions.Add(bible);
			}
		}

		public bool IsBibleInstalled(
			string filename,
			out IBible bible,
			out bool isEarlierVersion,
			out string currentFilename)
		{
			Logger.Log(Level.Info, "ENTER: IsBibleInstalled. {0}", filename);

			bible = null;
			isEarlierVersion = false;
			currentFilename = null;

			try
			{
				// Reduces a full path to its file name before parsing; only the platform's
				// directory separator is checked.
				if (filename.Contains(Path.DirectorySeparatorChar))
				{
					filename = Path.GetFileName(filename);
				}

				string bibleName = Path.GetFileNameWithoutExtension(filename);

				// For 'KJV-2.0.xyz' the stem 'KJV-2.0' contains a hyphen, so the name becomes
				// 'KJV', cut from the file name at its first hyphen; 'KJV.xyz' gives 'KJV'
				// directly.
				if (bibleName.Contains("-"))
				{
					bibleName = filename.Substring(0, filename.IndexOf('-'));
				}

				Version version = Bible.GetBibleVersionFromFilename(filename);

				// The private overload matches by name only, ignoring case; any exception here,
				// including one from version parsing, is logged and reported as not installed.
				return this.IsBibleInstalled(bibleName, version, out bible, out isEarlierVersion, out currentFilename);
			}
			catch (Exception e)
			{
				Logger.Log(Level.Error, "Failed to install Bible from '{0}'. {1}", filename, e.Message);
				Logger.Log(Level.Debug, "Failed to install Bible.", e);
				return false;
			}
			finally
			{
				Logger.Log(Level.Info, "LEAVE: IsBibleInstalled");
			}
		}

		/// <summary>
		/// Internet Bibles are only added to the in-memory list, with no file copied, and the list
		/// is re-sorted so InstalledBibles stays in display-name order.
		/// </summary>
		public void AddInternetBible(IInternetBible bible)
		{
			if (bible != null)
			{
				this.m_installedBibles.Add(bible);
				this.SortInstalledBibles();
			}
		}

		public IBible GetBible(string name)
		{
			// Both sides are lower-cased with the current culture before comparing, so name must
			// not be null; when several entries share a name, the first in display-name order is
			// returned.
			IEnumerable<IBible> bibles = from bible in m_installedBibles
										 where bible.Name.ToLower() == name.ToLower()
										 select bible;

			if (bibles.Count() > 0)
			{
				return bibles.First();
			}

			return null;
		}

		#endregion Public Methods

		#region Private Methods

		private void Initialise()
		{
			try
			{
				// The list is created before any early return, so other members can use it even
				// when no Bible folder exists.
				this.m_installedBibles = new List<IBible>();

				// Load the default bibles.
				string userBiblesPath = GetUserBiblePath();

				// Returns with an empty list only when neither folder exists; otherwise each
				// folder that exists is loaded.
				if (!Directory.Exists(Constants.BiblesPath) && !Directory.Exists(userBiblesPath))
				{
					Logger.Log(Level.Warn, "No Bibles found to load");
					return;
				}

				// The built-in folder is loaded first, so when a user-folder file has the same
				// display name and version, the built-in copy is the one kept.
				this.LoadBiblesInDirectory(this.m_installedBibles, Constants.BiblesPath);
				this.LoadBiblesInDirectory(this.m_installedBibles, userBiblesPath);
				this.SortInstalledBibles();
			}
			catch (Exception e)
			{
				Logger.Log(Level.Error, "Failed to initialise the Bibles. {0}", e.Message);
				// Any failure here other than a per-file load error, which LoadBiblesInDirectory
				// handles itself, reaches the constructor's caller as a NorbeRaException.
				throw new NorbeRaException("There was a problem loading the installed Bibles.", e);
			}
		}

		private static string GetUserBiblePath()
		{
			// Builds CommonApplicationData, then Constants.NorbeRa, then Constants.BiblesPath;
			// CommonApplicationData is shared by all users of the machine.
			string userBiblesPath = Path.Combine(
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.NorbeRa),
				Constants.BiblesPath);

			return userBiblesPath;
		}

		private void LoadBiblesInDirectory(List<IBible> bibles, string biblesPath)
		{
			if (!Directory.Exists(biblesPath))
			{
				return;
			}

			string[] files = Directory.GetFiles(biblesPath);

			foreach (string biblefile in files)
			{
				try
				{
					// Constructing a Bible is the validity test: a file that throws is logged and
					// skipped, so one bad file doesn't stop the rest from loading.
					var bible = new Bible(biblefile, this);
					bool alreadyLoaded = false;

					foreach (var loadedBible in bibles)
					{
						// Duplicates are judged by display name and version together, so two
						// versions of the same Bible both load.
						if (bible.DisplayName == loadedBible.DisplayName
							&& bible.Version == loadedBible.Version)
						{
							alreadyLoaded = true;
						}
					}

					if (!alreadyLoaded)
					{
						bibles.Add(bible);
					}
				}
				catch (Exception e)
				{
					Logger.Log(Level.Error, "Failed to load Bible from {0}. {1}", biblefile, e.Message);
					Logger.Log(Level.Debug, e.ToString());
				}
			}
		}

		private static void DeleteInstalledVersion(BibleDownload download, string userBiblesPath)
		{
			try
			{
				string installedFilename = null;

				if (download.AlreadyInstalled && !string.IsNullOrEmpty(download.CurrentFilename))
				{
					installedFilename = Path.Combine(userBiblesPath, Path.GetFileName(download.CurrentFilename));

					if (!string.IsNullOrEmpty(installedFilename))
					{
						File.Delete(installedFilename);
					}
				}
			}
			catch
			{
			}
		}

		private void SortInstalledBibles()
		{
			// string.CompareTo uses the current culture's ordering; callers sort after each
			// addition so the list stays ordered.
			this.m_installedBibles.Sort((a, b) => { return a.DisplayName.CompareTo(b.DisplayName); });
		}

		private bool DoInstallBible(BibleDownload download, string biblePath, out IBible installedBible, out string reason)
		{
			installedBible = null;
			reason = null;

			bool isEarlierVersion;
			string currentFilename;
			string installedBiblePath = string.Empty;

			// A null download means a local file, whose name and version come from its file name;
			// otherwise they come from the download record.
			if (download == null)
			{
				// Install stops only when the same name is already installed at an equal or later
				// version; a newer incoming version goes on as an upgrade.
				if (this.IsBibleInstalled(biblePath, out installedBible, out isEarlierVersion, out currentFilename) && !isEarlierVersion)
				{
					reason = string.Format("The {0} is already installed.", installedBible.DisplayName);
					return false;
				}

				installedBiblePath = Path.Combine(GetUserBiblePath(), Path.GetFileName(biblePath));
			}
			else
			{
				if (this.IsBibleInstalled(download.Name, download.Version, out installedBible, out isEarlierVersion, out currentFilename)
					&& !isEarlierVersion)
				{
					reason = string.Format("The {0} is already installed.", installedBible.DisplayName);
					return false;
				}

				if (Path.GetExtension(biblePath).Contains("tmp"))
				{
					// The download was saved under a temporary name, so the Bible is stored under the download's filename.
					installedBiblePath = Path.Combine(GetUserBiblePath(), Path.GetFileName(download.Filename));
				}
				else
				{
					installedBiblePath = Path.Combine(GetUserBiblePath(), Path.GetFileName(biblePath));
				}
			}

			if (!Directory.Exists(GetUserBiblePath()))
			{
				Directory.CreateDirectory(GetUserBiblePath());
			}

			// Copies with overwrite, so a file of the same name already in the user folder is
			// replaced before the new Bible is validated.
			File.Copy(biblePath, installedBiblePath, true);

			try
			{
				// Validation happens after the copy, which is why both catch blocks below delete
				// the copied file when construction fails.
				var newBible = new Bible(installedBiblePath, this);

				if (isEarlierVersion)
				{
					// The old entry is found by display name, not by the name used in the version
					// check.
					IBible oldVersion = this.m_installedBibles.Find((b) => { return b.DisplayName == newBible.DisplayName; });

					if (oldVersion != null)
					{
						this.m_installedBibles.Remove(oldVersion);
					}

					try
					{
						// A failure to delete the old file is ignored, so the upgrade still
						// completes.
						File.Delete(Path.Combine(GetUserBiblePath(), currentFilename));
					}
					catch
					{ }
				}

				this.m_installedBibles.Add(newBible);
				this.SortInstalledBibles();
				installedBible = newBible;

				return true;
			}
			catch (InvalidBibleFileException)
			{
				// An invalid file is rethrown to the caller after the copy is removed, instead of
				// being reported through reason.
				if (File.Exists(installedBiblePath))
				{
					File.Delete(installedBiblePath);
				}

				throw;
			}
			catch (Exception ex)
			{
				if (File.Exists(installedBiblePath))
				{
					File.Delete(installedBiblePath);
				}

				// Other failures come back as false, with the exception message in reason.
				reason = ex.Message;
				return false;
			}
		}

		private bool IsBibleInstalled(string name, Version version, out IBible installedBible, out bool isEarlierVersion, out string currentFilename)
		{
			installedBible = null;
			isEarlierVersion = false;
			currentFilename = null;

			foreach (var bible in this.m_installedBibles)
			{
				// Names match ignoring case; the first match wins and its version sets
				// isEarlierVersion, so installed 1.0 against incoming 1.1 gives true.
				if (string.Compare(bible.Name, name, true) == 0)
				{
					installedBible = bible;
					isEarlierVersion = bible.Version < version;
					currentFilename = bible.Filename;
					return true;
				}
			}

			return false;
		}

		private static string UpdateInstalledBible(string biblePath, string userBiblesPath, string filename, bool deleteOriginal)
		{
			string targetFile = Path.Combine(userBiblesPath, Path.GetFileName(filename));

			// Copy the Bible to the user Bible path.
			if (biblePath.ToLower() != targetFile.ToLower() && !File.Exists(targetFile))
			{
				File.Copy(biblePath, targetFile, true);

				if (deleteOriginal)
				{
					File.Delete(biblePath);
				}

				return targetFile;
			}

			return null;
		}

		private static string CheckUserBiblesPath()
		{
			string userBiblesPath = GetUserBiblePath();

			if (!Directory.Exists(userBiblesPath))
			{
				Directory.CreateDirectory(userBiblesPath);
			}

			return userBiblesPath;
		}

		#endregion Private Methods

		#endregion Methods

		#region Members

		/// <summary>
		/// The list is static, so every BibleManager instance shares it.
		/// </summary>
		private static List<IProtectedBible> s_protectedBibleDefinitions;

		/// <summary>
		/// The list is sorted by display name after the constructor's load and after each addition;
		/// entries may be file-based Bibles or internet Bibles.
		/// </summary>
		private List<IBible> m_installedBibles;

		#endregion Members
	}

	#endregion
}
