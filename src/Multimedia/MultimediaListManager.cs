/*
 * Saves and reloads per-type lists of known media file paths as text, one path per line. Each list
 * lives in its own file under the application data folder, named by formatting a template with the
 * type. SaveKnownPaths overwrites the file. GetKnownPaths reads it back, keeping only paths that
 * still exist on disk. Both methods log entry and exit at debug level, and read or write failures
 * are logged rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net.Core;

namespace NorbeRa.Multimedia
{
    public static class MultimediaListManager
    {
        public static void SaveKnownPaths(IEnumerable<String> paths, MultimediaFileType type)
        {
            Logger.Log(Level.Debug, "Enter: MultimediaListManager.SaveKnownPaths");

            // Computed outside the try so the catch block can name the file in its log; an
            // exception here propagates to the caller.
            String filename = MultimediaListManager.GetMultimediaKnownItemsFilename(type);
            try
            {
                // Returning early leaves any existing file for that type untouched.
                if (type == MultimediaFileType.None)
                {
                    Logger.Log(Level.Warn, "Attempt to persist unknown list of multimedia items");
                    return;
                }

                // A null sequence keeps the previous file, whereas an empty sequence truncates it
                // to nothing.
                if (paths == null)
                {
                    Logger.Log(Level.Warn, "Attempt to persist null list of multimedia items");
                    return;
                }

                // Passing false overwrites rather than appends.
                using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
                {
                    foreach (String path in paths)
                    {
                        // A null element throws, and the catch below handles it; the lines already
                        // written are kept when the writer is disposed.
                        writer.WriteLine(path.Trim());
                    }
                }
            }
            catch (Exception x)
            {
                // The Error entry names only the file; the full exception is logged separately at
                // Debug.
                Logger.Log(Level.Error, "Failed to write multimedia known item list to {0}", filename);
                Logger.Log(Level.Debug, "Failed to write multimedia known item list", x);
            }
            finally
            {
                Logger.Log(Level.Debug, "Exit: MultimediaListManager.SaveKnownPaths");
            }
        }

        public static IList<String> GetKnownPaths(MultimediaFileType type)
        {
            Logger.Log(Level.Debug, "Enter: MultimediaListManager.GetKnownPaths");

            // Stays empty when the file is absent or the type has never been saved.
            List<String> results = new List<String>();

            try
            {
                String filename = MultimediaListManager.GetMultimediaKnownItemsFilename(type);

                if (File.Exists(filename))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(filename))
                        {
                            String path;
                            while ((path = reader.ReadLine()) != null)
                            {
                                // Entries whose files have since been deleted are dropped, as are
                                // blank lines, since File.Exists returns false for an empty path.
                                if (File.Exists(path))
                                {
                                    results.Add(path);
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // A failure partway through still returns the paths gathered before it.
                        Logger.Log(Level.Error, "Failed to load multimedia known item list from {0}", filename);
                        Logger.Log(Level.Debug, "Failed to load multimedia known item list", x);
                    }
                }

                return results;
            }
            finally
            {
                Logger.Log(Level.Debug, "Exit: MultimediaListManager.GetKnownPaths");
            }
        }

        private static String GetMultimediaKnownItemsFilename(MultimediaFileType type)
        {
            // Formatting the template with the enum value gives each file type its own list file.
            return Path.Combine(
                NorbeRaSystem.ApplicationDataFolder,
                String.Format(Constants.MultimediaListFileTemplate, type));
        }
    }
}
