/*
 * Tests PowerPointShowManager against a faked installation. InstallPowerPoint writes an empty
 * executable and points the Office 16 InstallRoot registry key at its folder, and the tests then
 * check presentations through the PowerPoint interop Application. They cover telling PowerPoint
 * from the viewer, listing and drawing a presentation, starting and stopping the slide show,
 * cloning and disposing, and saving a show in a schedule. Dispose removes only the registry keys
 * the tests created.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using NorbeRa.Configuration;
using NorbeRa.Multimedia;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class PowerPointTests : AppDataTest
    {
        private const string InstallRoot = @"SOFTWARE\Microsoft\Office\16.0\PowerPoint\InstallRoot";

        /// <summary>
        /// Captured when each test instance is constructed, before the test writes to the registry,
        /// so Dispose knows whether SOFTWARE\Microsoft already existed.
        /// </summary>
        private readonly bool m_hadMicrosoftKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft") != null;

        /// <summary>
        /// The executable is empty; detection depends only on its name and folder, which is how
        /// POWERPNT.EXE and PPTVIEW.EXE are told apart.
        /// </summary>
        private void InstallPowerPoint(string executable)
        {
            string folder = Path.Combine(Scratch, "Office");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, executable), "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallRoot))
                key.SetValue("Path", folder);
        }

        public override void Dispose()
        {
            // Deletes only the Office subtree when the Microsoft key already existed, and
            // otherwise the whole Microsoft key the test created.
            Registry.LocalMachine.DeleteSubKeyTree(m_hadMicrosoftKey ? @"SOFTWARE\Microsoft\Office" : @"SOFTWARE\Microsoft", false);
            base.Dispose();
        }

        private PowerPointShowManager LoadInPowerPoint(string name)
        {
            // Resets the options so each test starts from the defaults.
            NorbeRaSystem.Options = new ApplicationOptions();
            InstallPowerPoint("POWERPNT.EXE");
            string file = Path.Combine(Scratch, name);
            File.WriteAllText(file, "slides");
            return PowerPointShowManager.LoadPresentation(file);
        }

        [Fact]
        public void APresentationIsLoadedListedDrawnAndRun()
        {
            PowerPointShowManager show = LoadInPowerPoint("Easter.pptx");
            // With POWERPNT.EXE installed, detection reports full PowerPoint rather than the
            // viewer, and reports that the interop assembly was found.
            Assert.True(PowerPointShowManager.PowerPointIsInstalled(out bool isViewer, out bool foundInterop));
            Assert.False(isViewer);
            Assert.True(foundInterop);
            Assert.Equal("Easter.pptx", show.Name);
            // Items holds one entry: the file name without its extension.
            Assert.Equal(new[] { "Easter" }, show.Items);

            var presentations = new PowerPoint.Application().Presentations;
            // Cloning opens another presentation, taken as the last one in the collection, and
            // disposing the clone must close it.
            var clone = (PowerPointShowManager)show.Clone();
            PowerPoint.Presentation cloned = presentations.Last();
            clone.Dispose();
            Assert.DoesNotContain(cloned, presentations);

            using (var bitmap = new Bitmap(64, 48))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Red);
                // Temp files are listed before drawing so the check afterwards can tell whether
                // drawing left new .tmp files behind.
                string[] temporaryFiles = Directory.GetFiles(Path.GetTempPath(), "*.tmp");
                show.DrawToImage(graphics, null);
                // Drawing over a red background must leave white at (10,10).
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
                Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.tmp").Except(temporaryFiles));
            }

            // The mode chosen before RunShow sets the presentation's advance mode: Manual gives
            // manual advance, and UseTimings gives slide timings.
            show.SlideshowMode = PowerPointShowMode.Manual;
            show.RunShow();
            PowerPoint.Presentation presentation = new PowerPoint.Application().Presentations.Last();
            Assert.Equal(PowerPoint.PpSlideShowAdvanceMode.ppSlideShowManualAdvance, presentation.SlideShowSettings.AdvanceMode);
            Assert.NotNull(presentation.SlideShowWindow);

            show.SlideshowMode = PowerPointShowMode.UseTimings;
            show.RunShow();
            Assert.Equal(PowerPoint.PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings, presentation.SlideShowSettings.AdvanceMode);

            var schedule = new Schedule();
            schedule.Items.Add(show);
            schedule.Save(Path.Combine(Scratch, "service.sch"));
            // The show survives a schedule save and load as a PowerPointShowManager with the same
            // name.
            var loaded = Assert.IsType<PowerPointShowManager>(Assert.Single(Schedule.Load(Path.Combine(Scratch, "service.sch")).Items));
            Assert.Equal("Easter.pptx", loaded.Name);
        }

        [Fact]
        public void ARunningShowStopsAndCanRunAgain()
        {
            PowerPointShowManager show = LoadInPowerPoint("Advent.pptx");
            int runs = 0;
            // Counts ContentUpdated events; each RunShow raises the event once.
            show.ContentUpdated += (s, e) => runs++;
            var presentations = new PowerPoint.Application().Presentations;

            show.RunShow();
            Assert.Equal(1, runs);
            PowerPoint.Presentation first = presentations.Last();

            // StopShow closes the presentation and its slide show window, and the next RunShow
            // opens a new presentation.
            show.StopShow();
            Assert.DoesNotContain(first, presentations);
            Assert.Null(first.SlideShowWindow);

            show.RunShow();
            Assert.Equal(2, runs);
            Assert.NotSame(first, presentations.Last());
            Assert.NotNull(presentations.Last().SlideShowWindow);
            show.StopShow();
        }

        [Fact]
        public void TheViewerIsToldFromPowerPointAndNoPowerPointIsRefused()
        {
            string file = Path.Combine(Scratch, "Easter.pptx");
            File.WriteAllText(file, "slides");
            // Nothing is installed yet, so detection fails and loading throws.
            Assert.False(PowerPointShowManager.PowerPointIsInstalled(out _, out _));
            Assert.Throws<NorbeRaException>(() => PowerPointShowManager.LoadPresentation(file));

            InstallPowerPoint("PPTVIEW.EXE");
            Assert.True(PowerPointShowManager.PowerPointIsInstalled(out bool isViewer, out _));
            Assert.True(isViewer);
            PowerPointShowManager show = PowerPointShowManager.LoadPresentation(file);
            Assert.Equal(new[] { "Easter" }, show.Items);
            // Captures log4net output in memory to check that drawing in viewer mode logs no
            // errors; the finally block resets the logging configuration for later tests.
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            try
            {
                using (var bitmap = new Bitmap(64, 48))
                using (var graphics = Graphics.FromImage(bitmap))
                    show.DrawToImage(graphics, null);
                Assert.DoesNotContain(log.PopAllEvents(), e => e.Level == log4net.Core.Level.Error);
            }
            finally
            {
                log4net.LogManager.GetRepository().ResetConfiguration();
            }

            var schedule = new Schedule();
            schedule.Items.Add(show);
            schedule.Save(Path.Combine(Scratch, "service.sch"));
            // Counts the open presentations so the assert afterwards shows that loading a viewer
            // show from a schedule opens none.
            int open = new PowerPoint.Application().Presentations.Count();
            var loaded = (PowerPointShowManager)Schedule.Load(Path.Combine(Scratch, "service.sch")).Items.Single();
            Assert.Equal(open, new PowerPoint.Application().Presentations.Count());

            string viewer = Path.Combine(Scratch, "Office", "PPTVIEW.EXE");
            // Makes the fake viewer executable and registers its folder under the Office 14 Common
            // InstallRoot key, which the test relies on for RunShow to start the viewer.
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot"))
                key.SetValue("Path", Path.GetDirectoryName(viewer));
            bool ended = false;
            loaded.ShowEnded += (s, e) => ended = true;
            loaded.RunShow();
            // SpinUntil returns false after 5000 ms, so the show must end and raise ShowEnded
            // within five seconds.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => ended, 5000));
        }
    }
}
