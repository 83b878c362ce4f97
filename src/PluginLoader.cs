/*
 * Finds plugin DLLs in the Plugins folder of the installation directory, loads each assembly, and
 * creates an instance of every concrete type that implements one of four plugin interfaces.
 * Importers and exporters go into the caller's dictionaries, keyed by display name, and the two
 * Bible kinds are handed to BibleManager. Failures are caught and logged per DLL and per type, so
 * one bad plugin does not stop the others from loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using log4net.Core;

namespace NorbeRa
{
    using BibleSupport;
    using Import;

    public class PluginLoader
    {
        public static void LoadPlugins(IDictionary<string, ISongImporter> importers, IDictionary<string, ISongExporter> exporters)
        {
            Logger.Log("ENTER: NorbeRaSystem.LoadPlugins");

            // Determine the NorbeRa installation directory, and from that
            //  the plugins directory
            string installRoot = GetInstallPath();
            // With no install path, no plugins load; this return and the next one both skip the
            // LEAVE log entry.
            if (string.IsNullOrEmpty(installRoot))
            {
                return;
            }
            string pluginsPath = Path.Combine(installRoot, Constants.PluginsDirectory);
            if (!Directory.Exists(pluginsPath))
            {
                Logger.Log(Level.Warn, "The plugins directory does not exist.");
                return;
            }
            LoadInstalledPlugins(pluginsPath, importers, exporters);
            Logger.Log("LEAVE: NorbeRaSystem.LoadPlugins");
        }
        /// <summary>
        /// Load all of the plugin DLLs in the plugins directory
        /// </summary>
        private static void LoadInstalledPlugins(string pluginsPath, IDictionary<string, ISongImporter> importers, IDictionary<string, ISongExporter> exporters)
        {
            string[] pluginDlls = Directory.GetFiles(pluginsPath, "*.dll");
            Logger.Log(Level.Info, "Found {0} DLLs that may contain plugins", pluginDlls.Length);
            foreach (string pluginDll in pluginDlls)
            {
                try
                {
                    Logger.Log(Level.Info, "Searching for plugins in {0}", Path.GetFileName(pluginDll));
                    // An exception from loading the assembly or from listing its types, such as a
                    // type that cannot be resolved, abandons only this DLL.
                    Assembly asm = Assembly.LoadFrom(pluginDll);
                    LoadPluginsInAssembly(asm, importers, exporters);
                }
                catch (Exception ex)
                {
                    Logger.Log(Level.Error, "Error loading plugins in {0}. {1}", Path.GetFileName(pluginDll), ex.Message);
                }
            }

        }
        private static void LoadPluginsInAssembly(Assembly importerAsm, IDictionary<string, ISongImporter> importers, IDictionary<string, ISongExporter> exporters)
        {
            foreach (Type type in importerAsm.GetTypes())
            {
                // Interfaces count as abstract, so this skips them along with abstract classes. A
                // type that implements several plugin interfaces gets a separate instance for each
                // one.
                if (!type.IsAbstract)
                {
                    // Assigning by key means a later plugin with the same DisplayName replaces the
                    // earlier one instead of throwing.
                    CreateInstanceFromPlugIn<ISongImporter>(type, instance => importers[instance.DisplayName] = instance);
                    CreateInstanceFromPlugIn<ISongExporter>(type, instance => exporters[instance.DisplayName] = instance);
                    CreateInstanceFromPlugIn<IInternetBible>(type, instance => NorbeRaSystem.BibleManager.AddInternetBible(instance));
                    CreateInstanceFromPlugIn<IProtectedBible>(type, instance => BibleManager.AddProtectedBibleDefinition(instance));
                }
            }
        }
        private static void CreateInstanceFromPlugIn<T>(Type type, Action<T> add) where T : class
        {
            try
            {
                // Type.GetInterface matches by simple name, so any interface with that name
                // qualifies, whatever its namespace.
                if (type.GetInterface(typeof(T).Name) == null)
                {
                    // Not a plugin of this kind
                    return;
                }
                // Instantiate an instance of the object
                Logger.Log(Level.Info, "{0} is an {1}", type.Name, typeof(T).Name);
                // CreateInstance needs a public parameterless constructor; when it fails, the
                // exception lands in the catch below and only this kind is skipped for the type.
                object instanceObj = type.Assembly.CreateInstance(type.FullName);
                add(instanceObj as T);
                Logger.Log(Level.Info, "Created {0} from {1}", typeof(T).Name, type.Name);
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Warn, "Failed to load {0} from {1}. {2}", typeof(T).Name, type.Name, ex.Message);
                Logger.Log(Level.Debug, ex.ToString());
            }
        }

        /// <summary>
        /// Returns the InstallPath value from the application's key under HKEY_LOCAL_MACHINE, and
        /// falls back to the folder of the entry assembly. It returns null or empty when neither
        /// source gives a path, and catches its own exceptions.
        /// </summary>
        private static string GetInstallPath()
        {
            try
            {
                string installPath = null;

                // First, try the installation path recorded in the registry
                try
                {
                    RegistryKey appSubKey = Registry.LocalMachine.OpenSubKey(Constants.AppRegKey);
                    if (appSubKey == null)
                    {
                        Logger.Log(Level.Error, "Unable to get installation path from the registry.");
                    }
                    else
                    {
                        // A missing value, or one that is not a string, gives null here and
                        // triggers the fallback below.
                        installPath = appSubKey.GetValue(Constants.AppInstallPathKey) as string;
                        appSubKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Level.Error, "Unable to determine installation path for plugins from the registry. {0}", ex.Message);

                }

                if (string.IsNullOrEmpty(installPath))
                {
                    // Next, use the directory of the entry assembly
                    try
                    {
                        // GetEntryAssembly can be null when the process was started from unmanaged
                        // code; the exception that follows is caught and logged.
                        installPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch
                    {
                        Logger.Log(Level.Error, "Unable to determine installation path for plugins from the loaded assembly.");
                    }
                }
                return installPath;
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Error, "Unable to determine installation path for plugins. {0}", ex.Message);
                return null;
            }
        }
    }
}
