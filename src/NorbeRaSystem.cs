/*
 * Holds the application's shared state as static members: options, song database, Bible manager,
 * overlays, importers and exporters, song usage, alerts, and the items on preview and live.
 * Initialise must run before any of these are read, because until then the properties are null. It
 * builds them in a fixed order and then lets plugins add to the importer and exporter
 * dictionaries, so those must exist first. The preview and live setters store a clone and tell
 * listeners through events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net.Core;
using NorbeRa.BibleSupport;
using NorbeRa.Configuration;
using NorbeRa.Import;
using NorbeRa.Overlays;
using NorbeRa.Properties;
using Microsoft.Win32;
using System.Threading;
using log4net.Config;
using log4net;
using System.Linq;
using NorbeRa.TextContent;
using log4net.Appender;

namespace NorbeRa
{
    public class NorbeRaSystem
    {
        /// <summary>
        /// Options backing field; InitialiseOptions fills it directly, so loading does not go
        /// through the setter's save to disk.
        /// </summary>
        private static ApplicationOptions g_options;

        private static AlertManager g_alertManager;

        /// <summary>
        /// Clone of the last value given to CurrentLiveItem, so later changes to the caller's
        /// object do not show here.
        /// </summary>
        private static IContentItem g_currentLiveItem;

        private static IContentItem g_currentPreviewItem;

        static NorbeRaSystem()
        {
        }

        /// <summary>
        /// Any exception from a step is logged and rethrown, and the later steps are skipped.
        /// Members set by earlier steps stay in place.
        /// </summary>
        public static void Initialise()
        {
            Logger.Log(Level.Info, "ENTER: NorbeRaSystem.Initialise");

            try
            {
                //The important static variables
                SongImporters = new Dictionary<string, ISongImporter>();
                SongExporters = new Dictionary<string, ISongExporter>();

                //The tasks we have to perform
                InitialiseLogging();
                // Options load before the song database and the other steps, so the resources
                // culture is already set when they run.
                InitialiseOptions();
                // If both the live and the last known good database fail to load, this throws and
                // Initialise stops here.
                InitialiseSongsDatabase();
                InitialiseBibles();
                InitialiseOverlays();
                InitialiseSongRecords();
                InitialiseAlertManager();

                // Load any plugins
                PluginLoader.LoadPlugins(SongImporters, SongExporters);
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Error, "Error initialising NorbeRa. {0}", ex.Message);
                Logger.Log(Level.Debug, ex.ToString());
                throw;
            }

            Logger.Log(Level.Info, "LEAVE: NorbeRaSystem.Initialise");
        }

        public static bool IsCultureAvailable(CultureInfo ci)
        {
            // English is always accepted. Any other language needs a folder named by its code
            // twice, relative to the current directory; French gives "fr" and checks "fr-fr", the
            // same form InitialiseOptions builds.
            return ci.TwoLetterISOLanguageName == "en" || Directory.Exists(ci.TwoLetterISOLanguageName + "-" + ci.TwoLetterISOLanguageName);
        }

        #region Public Properties

        public static SongDatabase SongDatabase { get; private set; }

        public static IBibleManager BibleManager { get; set; }

        public static IList<IOverlay> Overlays { get; private set; }

        public static IDictionary<string, ISongImporter> SongImporters { get; private set; }

        public static IDictionary<string, ISongExporter> SongExporters { get; private set; }

        public static SongUsageRecorder SongUsage { get; private set; }

        public static ApplicationOptions Options
        {
            get
            {
                return g_options;
            }
            set
            {
                g_options = value;
                // Every assignment writes the options to disk at once, so the value must not be
                // null.
                g_options.SaveToDisk();
            }
        }

        public static AlertManager AlertManager
        {
            get { return g_alertManager; }
        }

        public static IContentItem CurrentPreviewItem
        {
            get
            {
                return g_currentPreviewItem;
            }
            set
            {
                // The value must not be null, since Clone is called on it. Listeners get the
                // caller's object, not the stored clone.
                g_currentPreviewItem = value.Clone() as IContentItem;

                // The event is raised with a null sender because the class is static.
                if (CurrentPreviewItemChanged != null)
                    CurrentPreviewItemChanged(null, new ContentItemChangedEventArgs(value));
            }
        }
        public static event EventHandler<ContentItemChangedEventArgs> CurrentPreviewItemChanged;

        public static IContentItem CurrentLiveItem
        {
            get
            {
                return g_currentLiveItem;
            }
            set
            {
                // Works the same as CurrentPreviewItem: the clone is stored and the original goes
                // to CurrentLiveItemChanged.
                g_currentLiveItem = value.Clone() as IContentItem;

                if (CurrentLiveItemChanged != null)
                    CurrentLiveItemChanged(null, new ContentItemChangedEventArgs(value));
            }
        }

        public static event EventHandler<ContentItemChangedEventArgs> CurrentLiveItemChanged;

        public static IOverlay FindOverlay(Guid ID)
        {
            // First throws when no overlay has this ID, so callers must only pass IDs of overlays
            // added in InitialiseOverlays.
            return Overlays.Where(overlay => overlay.ID == ID).First();
        }

        #endregion

        // Private *************************************************************

        private static void InitialiseSongsDatabase()
        {
            Logger.Log(Level.Info, "ENTER: NorbeRaSystem.InitialiseSongsDatabase");

            // If we can't load the songs, use the LKG one

            try
            {
                // The first attempt loads the live database file.
                SongDatabase = SongDatabase.Load();
            }
            catch (Exception exception)
            {
                Logger.Log(Level.Info, "Using last known good database if possible to do so. {0}", exception.Message);
                Logger.Log(Level.Debug, exception.ToString());
                // Retries from the last known good copy. If this also throws, the exception
                // reaches Initialise.
                SongDatabase = SongDatabase.Load(true);
            }
            
            Logger.Log(Level.Info, "LEAVE: NorbeRaSystem.InitialiseSongsDatabase");
        }

        public static RegistryKey OpenUsersRegistryKey(bool allowWrite)
        {
            try
            {
                // Opens the key read-only unless allowWrite is true.
                RegistryKey userKey = Registry.CurrentUser.OpenSubKey(Constants.AppRegKey, allowWrite);
                if (userKey == null)
                    userKey = Registry.CurrentUser.CreateSubKey(Constants.AppRegKey);
                return userKey;
            }
            catch (Exception ex) 
            {
                Logger.Log(Level.Error, "Unable to create or open user's registry key. {0}", ex.Message);
                // On any failure callers get null, not an exception, and must check for it.
                return null;
            }
        }

        public static Version CurrentVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public static string ApplicationDataFolder
        {
            get
            {
                // InitialiseLogging builds the same base folder for its log files.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.NorbeRa);
                
            }
        }

        private static void InitialiseLogging()
        {
            // Reads the log4net settings from the application configuration before the appenders
            // are changed below.
            XmlConfigurator.Configure();

            // Alter the log file to point to the common application data folder - we can't write
            // to the default location which is where the evxe is.

            foreach (var appender in LogManager.GetRepository().GetAppenders().Where(iAppender => iAppender is FileAppender)) 
  
            { 
                FileAppender fileAppender = (FileAppender) appender;

                // Keeps each appender's file name but moves it into the application's folder under
                // common application data; for example "app.log" ends up in that folder as
                // "app.log".
                fileAppender.File = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                        Path.Combine(Constants.NorbeRa, Path.GetFileName(fileAppender.File)));

                // log4net only uses the new File value after ActivateOptions, so without this the
                // old path stays open.
                fileAppender.ActivateOptions();
            }


        }

        private static void InitialiseBibles()
        {
            Logger.Log("ENTER: NorbeRaSystem.InitialiseBibles");

            BibleManager = new BibleManager();

            Logger.Log("LEAVE: NorbeRaSystem.InitialiseBibles");
        }

        private static void InitialiseOverlays()
        {
            Logger.Log("ENTER: NorbeRaSystem.InitialiseOverlays");

            // The overlay list is fixed here; FindOverlay can only find these two entries.
            Overlays = new List<IOverlay>();

            Overlays.Add(new Alert());
            Overlays.Add(new InvalidLicenseOverlay());

            Logger.Log("LEAVE: NorbeRaSystem.InitialiseOverlays");
        }

        private static void InitialiseSongRecords()
        {
            Logger.Log("ENTER: NorbeRaSystem.InitialiseSongRecords");

            SongUsage = new SongUsageRecorder();
            // Usage loads on a thread-pool thread, so Initialise returns without waiting and
            // SongUsage can be read before loading finishes.
            ThreadPool.QueueUserWorkItem(state => SongUsage.LoadCurrentMonthlyUsage());

            Logger.Log("LEAVE: NorbeRaSystem.InitialiseSongRecords");
        }

        private static void InitialiseAlertManager()
        {
            Logger.Log("ENTER: NorbeRaSystem.InitialiseAlertManager");

            g_alertManager = new AlertManager();
            // Alerts are loaded now, so AlertManager is filled once Initialise returns.
            g_alertManager.LoadAlerts();

            Logger.Log("LEAVE: NorbeRaSystem.InitialiseAlertManager");
        }

        private static void InitialiseOptions()
        {
            Logger.Log("ENTER: NorbeRaSystem.InitialiseOptions");

            //gotta do this first, since all the controls will want to look it up
            g_options = ApplicationOptions.LoadFromDisk();

            Logger.Log(Level.Info, "Setting resources culture to {0}", g_options.GeneralOptions.LocaleName);

            // A null locale leaves Resources.Culture as it is.
            if(g_options.GeneralOptions.LocaleName != null)
                try
                {
                    // The code is doubled into a full culture name; "de" gives "de-de".
                    Resources.Culture = new CultureInfo(string.Format("{0}-{0}", g_options.GeneralOptions.LocaleName));
                }
                catch
                {
                    // If the doubled name is not a valid culture, the bare code is used. If that
                    // also fails, the error reaches Initialise.
                    Resources.Culture = new CultureInfo(string.Format("{0}", g_options.GeneralOptions.LocaleName));
                }

            Logger.Log("LEAVE: NorbeRaSystem.InitialiseOptions");
        }
    }
}
