/*
 * Reads this month's song usage file into an in-memory list of (date, song id, title) records. The
 * path is the application data folder, a usage subfolder and a file name formatted from the
 * current date. A missing file is logged and leaves the list as it was. Bad lines are logged and
 * skipped one by one. Any other exception is logged and ends the load, and the records added
 * before it stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using log4net.Core;
using NorbeRa.Properties;

namespace NorbeRa
{
    /// <summary>
    /// Keeps the record of which songs have been used this month.
    /// </summary>
    public class SongUsageRecorder
    {
        private readonly List<(DateTime Date, Guid SongId, string Title)> m_records = new List<(DateTime, Guid, string)>();

        /// <summary>
        /// Reads this month's usage file: one record a line, "date|song id|title".
        /// </summary>
        public void LoadCurrentMonthlyUsage()
        {
            try
            {
                string filename = Path.Combine(
                    Path.Combine(NorbeRaSystem.ApplicationDataFolder, Constants.SongUsageDataDirectory),
                    string.Format(Constants.MonthlySongUsageReportFilename, DateTime.Now));

                if (!File.Exists(filename))
                {
                    Logger.Log(Level.Info, Resources.SongRecorderFileMissing, filename);
                    return;
                }

                foreach (string line in File.ReadAllLines(filename))
                {
                    // Splitting into at most three parts keeps any '|' inside the title, so
                    // "d|id|A|B" gives the title "A|B".
                    string[] fields = line.Split(new[] { '|' }, 3);
                    DateTime date;
                    Guid songId;

                    // The date is parsed with the invariant culture and round-trip kind, so a
                    // round-trip date text keeps its UTC or local marker.
                    if (fields.Length == 3
                        && DateTime.TryParse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date)
                        && Guid.TryParse(fields[1], out songId))
                    {
                        lock (m_records)
                        {
                            m_records.Add((date, songId, fields[2]));
                        }
                    }
                    else
                    {
                        Logger.Log(Level.Warn, Resources.InvalidSongUsageRecord, line);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Error, "Failed to load the song usage records. {0}", ex.Message);
            }
        }
    }
}
