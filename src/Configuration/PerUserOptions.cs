/*
 * Keeps per-user interface settings as named values under the user's registry key from
 * NorbeRaSystem.OpenUsersRegistryKey: form bounds, song list column names and widths, the song
 * search mode and a flag for hiding the live display warning. The static constructor creates the
 * single instance exposed through Options, and that instance builds a PerUserBibleOptions which
 * loads its own saved selections. Each method opens the key, reads or writes one value and closes
 * it, catching and logging any exception rather than throwing. Lists are stored as delimited
 * strings: commas for bounds, semicolons for columns and widths, and a pipe between search mode
 * and property index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Core;
using Microsoft.Win32;
using NorbeRa.Properties;

namespace NorbeRa.Configuration {
    public class PerUserOptions {
        #region Constructors

        /// <summary>
        /// Initializes the <see cref="PerUserOptions"/> class.
        /// </summary>
        static PerUserOptions() {
            // Runs once, before the first use of Options, so the Bible selection registry read
            // happens at that moment rather than at application start.
            Options = new PerUserOptions();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="PerUserOptions"/> class from being created.
        /// </summary>
        private PerUserOptions() {
            // PerUserBibleOptions reads its saved selections from the registry inside its own
            // constructor, so the Bible options are loaded as soon as this instance exists.
            BibleOptions = new PerUserBibleOptions();
        }
        #endregion

        /// <summary>
        /// Only the static constructor assigns this, so every caller shares the same instance.
        /// </summary>
        public static PerUserOptions Options { get; private set; }

        /// <summary>
        /// Gets the bible options.
        /// </summary>
        public PerUserBibleOptions BibleOptions { get; private set; }

        #region Public Methods

        /// <summary>
        /// Persists the form's bounds.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="bounds">The bounds.</param>
        public void SaveFormBounds(string name, IEnumerable<int> bounds) {
            // Declared outside the try so the finally block can close the key whether the write
            // succeeds, fails or is skipped.
            RegistryKey registryKey = null;

            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(true);

                // If the key cannot be opened, nothing is written and no error is logged.
                if (registryKey != null) {
                    // The separator is added only once value is non-empty, so bounds 10, 20, 300
                    // and 200 are stored as "10,20,300,200"; an empty sequence leaves value null.
                    string value = null;

                    // The inner handler logs failures with the form name, keeping them apart from
                    // failures to open the key.
                    try {
                        foreach (int valuePart in bounds) {
                            if (!string.IsNullOrEmpty(value)) {
                                value += ",";
                            }

                            value += valuePart.ToString();
                        }

                        registryKey.SetValue(name, value);
                    } catch (Exception ex) {
                        Logger.Log(string.Format("Failed to save form specific parameters for {0}. {1}", name, ex.Message));
                    }
                }
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to save window & control sizes. {0}", ex.Message));
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
        }

        /// <summary>
        /// Retrieves a forms bounds.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>An array of max 4 integers</returns>
        public List<int> GetFormBounds(string name) {
            var bounds = new List<int>();
            RegistryKey registryKey = null;
            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(false);

                if (registryKey != null) {
                    // GetValue returns null when the name is absent, so ToString throws and the
                    // outer handler returns the empty list.
                    var boundsParts = registryKey.GetValue(name).ToString().Split(new char[] {','});
                    // Fewer than four parts yields an empty list; four or more parts are all
                    // parsed and kept.
                    if (boundsParts.Length < 4) {
                        return bounds;
                    }

                    for (var partLoop = 0; partLoop < boundsParts.Length; partLoop++) {
                        int part;
                        // One unparsable part discards everything, so "10,x,300,200" gives an
                        // empty list rather than a partial one.
                        if (!int.TryParse(boundsParts[partLoop], out part)) {
                            return new List<int>();
                        }

                        bounds.Add(part);
                    }
                }
                // When the key could not be opened this is still the empty list.
                return bounds;
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to set window & control sizes. {0}", ex.Message));
                return bounds;
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
        }

        /// <summary>
        /// Saves the song view columns that have been selected.
        /// </summary>
        /// <param name="columns">The columns.</param>
        public void SaveSongViewColumnSelection(IEnumerable<string> columns) {
            RegistryKey registryKey = null;
            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(true);

                if (registryKey != null) {
                    string value = null;

                    // Names are joined with semicolons, so Title and Author become "Title;Author",
                    // matching the split in GetSongViewColumnSelection.
                    foreach (string valuePart in columns) {
                        if (!string.IsNullOrEmpty(value)) {
                            value += ";";
                        }

                        value += valuePart;
                    }

                    registryKey.SetValue(Constants.SongColumnSelection, value);
                }
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to save column selection. {0}", ex.Message));
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
        }

        /// <summary>
        /// Gets the song view columns that have been selected.
        /// </summary>
        /// <returns>A list of column names</returns>
        public IEnumerable<string> GetSongViewColumnSelection() {
            RegistryKey registryKey = null;
            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(false);

                if (registryKey != null) {
                    string columns = registryKey.GetValue(Constants.SongColumnSelection) as string;
                    if (columns != null) {
                        return columns.Split(new char[] {';'});
                    }
                }
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to retrieve column selection. {0}", ex.Message));
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
            // Reached when the key or value is missing or reading failed, giving a single Title
            // column as the default selection.
            return new [] {"Title"};
        }


        /// <summary>
        /// Saves the song view column widths.
        /// </summary>
        /// <param name="widths">The widths.</param>
        public void SaveSongViewColumnWidths(int[] widths) {
            RegistryKey registryKey = null;
            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(true);
                if (registryKey != null) {
                    // Widths 120 and 80 are written as "120;80", the format
                    // GetSongViewColumnWidths splits.
                    var buffer = new System.Text.StringBuilder();
                    foreach (var width in widths) {
                        if (buffer.Length > 0) {
                            buffer.Append(";");
                        }
                        buffer.Append(width);
                    }

                    registryKey.SetValue(Constants.SongColumnWidths, buffer.ToString());
                }
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to save column widths. {0}", ex.Message));
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
        }

        /// <summary>
        /// Gets the song view column widths.
        /// </summary>
        /// <returns>One int value per column</returns>
        public int[] GetSongViewColumnWidths() {
            RegistryKey registryKey = null;
            try {
                registryKey = NorbeRaSystem.OpenUsersRegistryKey(false);
                if (registryKey != null) {
                    string columnWidths = registryKey.GetValue(Constants.SongColumnWidths) as string;
                    // An absent or empty value falls through to the null return.
                    if (!string.IsNullOrEmpty(columnWidths)) {
                        var widths = new List<int>();
                        foreach(var rawwidth in columnWidths.Split(new[] { ';' })) {
                            int width;
                            if (int.TryParse(rawwidth, out width)) {
                                widths.Add(width);
                            } else {
                                // Any unparsable entry rejects the whole set, so callers get every
                                // width or none.
                                return null;
                            }
                        }

                        return widths.ToArray();
                    }
                }
            } catch (Exception ex) {
                Logger.Log(string.Format("Failed to retrieve column widths. {0}", ex.Message));
            } finally {
                if (registryKey != null) {
                    registryKey.Close();
                    registryKey = null;
                }
            }
            // Null means no usable saved widths; callers must check for it before indexing.
            return null;
        }

        /// <summary>
        /// Saves the user's search options.
        /// </summary>
        /// <param name="searchMode">The search mode.</param>
        /// <param name="propertiesOptionIndex">Index of the properties option.</param>
        public void SaveUserSearchOptions(SongSearchMode searchMode, int propertiesOptionIndex) {
            Logger.Log(Level.Debug, "ENTER: SaveUserSearchOptions");

            try {
                using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(true)) {
                    // The enum is written by name, so Title with index 2 is stored as "Title|2".
                    string searchoptions = string.Format("{0}|{1}", searchMode, propertiesOptionIndex);
                    registry.SetValue(Constants.SongSearchOptionsRegValue, searchoptions);
                }
            } catch (Exception ex) {
                Logger.Log(Level.Error, "Unable to save user's search options. {0}", ex.Message);
            } finally {
                Logger.Log(Level.Debug, "EXIT: LoadUserSearchOptions");
            }
        }

        /// <summary>
        /// Loads the user's search options.
        /// </summary>
        /// <param name="searchMode">The search mode.</param>
        /// <param name="propertiesOptionIndex">Index of the properties option.</param>
        public void LoadUserSearchOptions(out SongSearchMode searchMode, out int propertiesOptionIndex) {
            // The out parameters must be assigned on every path; these defaults survive when the
            // value is absent, the key cannot be opened or parsing throws.
            searchMode = SongSearchMode.Title;
            propertiesOptionIndex = -1;

            Logger.Log(Level.Debug, "ENTER: LoadUserSearchOptions");

            try {
                string searchOptions;
                // If the key is null, GetValue throws and the handler below keeps the defaults.
                using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(false))
                    searchOptions = registry.GetValue(Constants.SongSearchOptionsRegValue) as string;

                if (!string.IsNullOrEmpty(searchOptions)) {
                    string[] parsedOptions = searchOptions.Split(new char[] {'|'});

                    //Get the search mode
                    if (parsedOptions.Length >= 1) {
                        // Enum.Parse throws on an unknown name; the catch leaves searchMode as
                        // Title and the index as -1.
                        searchMode = (SongSearchMode) Enum.Parse(typeof (SongSearchMode), parsedOptions[0]);
                    }

                    //Get the search property	
                    if (parsedOptions.Length >= 2) {
                        // When parsing fails, TryParse sets the index to 0, so a stored
                        // "Title|abc" returns 0 instead of the -1 default.
                        Int32.TryParse(parsedOptions[1], out propertiesOptionIndex);
                    }
                }
            } catch (Exception ex) {
                Logger.Log(Level.Error, "Unable to read user's search options. {0}", ex.Message);
            } finally {
                Logger.Log(Level.Debug, "EXIT: LoadUserSearchOptions");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the flag that notifies us whether to suppress
        /// the live display support warning has been set or not.
        /// </summary>
        /// <remarks>The property retrieves a DWORD value from the registry, which is either
        /// one or zero, if the value is not one, the flag is determined to be false</remarks>
        /// <value>
        /// 	<c>true</c> if hide display warning; otherwise, <c>false</c>.
        /// </value>
        public bool HideDisplayWarningFlag {
            get {
                Logger.Log(Level.Debug, "ENTER: get_HideDisplayWarningFlag");

                try {
                    // A missing value yields the default 0 and so false; a value stored as
                    // anything other than a 32-bit integer makes the cast throw and ends at the
                    // false return below.
                    using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(false))
                        return (int)registry.GetValue(Constants.HideDisplayWarningFlagRegValue, 0) == 1;
                } catch (Exception ex) {
                    Logger.Log(Level.Error, "Unable to read user's live dispay options. {0}", ex.Message);
                } finally {
                    Logger.Log(Level.Debug, "EXIT: get_HideDisplayWarningFlag");
                }

                // Reached only when reading the key or casting the value threw.
                return false;
            }
            set {
                Logger.Log(Level.Debug, "ENTER: set_HideDisplayWarningFlag");

                try {
                    // Writing an explicit DWord of 1 or 0 keeps the stored type compatible with
                    // the getter's integer cast.
                    using (RegistryKey registry = NorbeRaSystem.OpenUsersRegistryKey(true))
                        registry.SetValue(Constants.HideDisplayWarningFlagRegValue, value ? 1 : 0, RegistryValueKind.DWord);
                } catch (Exception ex) {
                    Logger.Log(Level.Error, "Unable to read user's live dispay options. {0}", ex.Message);
                } finally {
                    Logger.Log(Level.Debug, "EXIT: set_HideDisplayWarningFlag");
                }
            }
        }
        #endregion
    }
}
