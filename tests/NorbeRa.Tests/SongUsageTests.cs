/*
 * Checks that loading the current month's song usage logs a "was not found" message when no report
 * exists. It then writes a report with one good line and three malformed ones, and expects exactly
 * three warnings, none naming the good line. A log4net memory appender captures the messages until
 * the configuration is reset.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class SongUsageTests : AppDataTest
    {
        [Fact]
        public void ThisMonthsUsageIsReadAndBadRecordsAreSkipped()
        {
            var log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            try
            {
                new SongUsageRecorder().LoadCurrentMonthlyUsage();
                Assert.Contains(log.PopAllEvents(), e => e.RenderedMessage.Contains("was not found"));

                string folder = Path.Combine(NorbeRaSystem.ApplicationDataFolder, Constants.SongUsageDataDirectory);
                Directory.CreateDirectory(folder);
                // The filename formats the report pattern with the current time, so this is the
                // file the recorder reads as this month's. Fields are separated by bars; the last
                // three lines fail on the date, the id and a missing third field.
                File.WriteAllLines(Path.Combine(folder, string.Format(Constants.MonthlySongUsageReportFilename, DateTime.Now)), new[]
                {
                    "2026-12-06T10:30:00|" + Guid.NewGuid() + "|Be Thou My Vision",
                    "yesterday|" + Guid.NewGuid() + "|Bad date",
                    "2026-12-06T10:30:00|not-a-guid|Bad id",
                    "2026-12-06T10:30:00|" + Guid.NewGuid(),
                });

                new SongUsageRecorder().LoadCurrentMonthlyUsage();
                string[] skipped = log.PopAllEvents().Where(e => e.Level == log4net.Core.Level.Warn).Select(e => e.RenderedMessage).ToArray();
                Assert.Equal(3, skipped.Length);
                Assert.DoesNotContain(skipped, m => m.Contains("Be Thou My Vision"));
            }
            finally
            {
                // Resetting detaches the memory appender from the shared repository so later tests
                // don't log into it.
                log4net.LogManager.GetRepository().ResetConfiguration();
            }
        }
    }
}
