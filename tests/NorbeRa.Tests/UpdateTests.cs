/*
 * Tests the path from update manifest to installed Bible. One test covers which software updates
 * and Bible downloads the parser keeps. The other fetches a Bible over HTTP from a local listener
 * and installs it. Both first install version 1.0.0 of a test Bible so the parser and installer
 * have something to compare against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NorbeRa.BibleSupport;
using NorbeRa.UpdateManagement;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class UpdateTests : AppDataTest
    {
        /// <summary>
        /// Used both for the expected download URLs and as the local listener's prefix.
        /// </summary>
        private static readonly string Host = UpdateChecker.GetUpdateHost();

        /// <summary>
        /// Attributes a usable version entry carries; the 4.0 entry omits them.
        /// </summary>
        private const string Complete = "requiredVersion=\"1.0\" requiredOSVersion=\"6.1\" size=\"1234\" date=\"2026-01-02\" description=\"Fixes\"";

        [Fact]
        public void AManifestListsNewerSoftwareAndTheBiblesToDownload()
        {
            var manager = new BibleManager();
            manager.InstallBible(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), out _, out _);
            // Only 2.1 should survive: 0.9 is older than the running 1.0, 3.0 is marked NoUpdate,
            // 4.0 lacks the attributes, and lowercase "critical" is expected to parse as Critical.
            // The NODATE Bible has no date and is expected to be dropped.
            string xml = "<Manifest>"
                + "<Version version=\"2.1\" filename=\"setup-2.1.exe\" updateType=\"critical\" " + Complete + "/>"
                + "<Version version=\"0.9\" filename=\"old.exe\" updateType=\"Optional\" " + Complete + "/>"
                + "<Version version=\"3.0\" filename=\"none.exe\" updateType=\"NoUpdate\" " + Complete + "/>"
                + "<Version version=\"4.0\" filename=\"short.exe\" updateType=\"Critical\"/>"
                + "<Bible version=\"1.1.0\" date=\"2026-01-02\" filename=\"TST-1-1-0.xml\" name=\"TST\" displayName=\"Test Bible\" size=\"10\"/>"
                + "<Bible version=\"1.0.0\" date=\"2026-01-02\" filename=\"ABC-1-0-0.xml\" name=\"ABC\" displayName=\"Another Bible\" size=\"10\"/>"
                + "<Bible version=\"1.0.0\" filename=\"NODATE-1-0-0.xml\" name=\"NODATE\" displayName=\"No date\" size=\"10\"/>"
                + "</Manifest>";

            NorbeRaUpdateManifest manifest = UpdateManifestParser.ParseManifest(manager, new Version(1, 0), xml);

            SoftwareUpdateRecord update = Assert.Single(manifest.SoftwareUpdateRecords);
            Assert.Equal(new Version(2, 1), update.NewVersion);
            Assert.Equal(SoftwareUpdateType.Critical, update.UpdateType);
            Assert.Equal(Host + "/dodownload.php?file=setup-2.1.exe", update.DownloadURL);
            Assert.Equal(1234, update.FileLength);

            // Downloads are expected in display-name order; the installed TST 1.0.0 makes the
            // 1.1.0 entry both installed and newer, and its URL gains the downloads/bibles/
            // prefix.
            Assert.Equal(new[] { "Another Bible", "Test Bible" }, manifest.BibleDownloads.Select(b => b.DisplayName));
            BibleDownload another = manifest.BibleDownloads[0], test = manifest.BibleDownloads[1];
            Assert.False(another.AlreadyInstalled);
            Assert.True(test.AlreadyInstalled && test.NewVersion);
            Assert.Equal("TST-1-0-0.xml", test.CurrentFilename);
            Assert.Equal(Host + "/dodownload.php?file=downloads/bibles/TST-1-1-0.xml", test.Uri);

            // An unclosed manifest yields null rather than an exception.
            Assert.Null(UpdateManifestParser.ParseManifest(manager, new Version(1, 0), "<Manifest>"));
        }

        /// <summary>
        /// Answers each request with the file named by its "file" query parameter, or 404; a
        /// missing parameter is looked up as an empty string. GetContextAsync throws once the
        /// listener stops, which ends the task.
        /// </summary>
        private static async Task Serve(HttpListener listener, IDictionary<string, byte[]> files)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                if (files.TryGetValue(context.Request.QueryString["file"] ?? string.Empty, out byte[] body))
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        [Fact]
        public async Task ADownloadedBibleIsInstalledInPlaceOfTheEarlierVersion()
        {
            var manager = new BibleManager();
            manager.InstallBible(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), out _, out _);
            byte[] newer = File.ReadAllBytes(WriteBible("TST-1-1-0.xml", "TST", "Test Bible"));
            var files = new Dictionary<string, byte[]> { ["downloads/bibles/TST-1-1-0.xml"] = newer };
            // Size is set to the served length so the parsed download size matches what the server
            // sends.
            string xml = "<M><Bible version=\"1.1.0\" date=\"2026-01-02\" filename=\"TST-1-1-0.xml\" name=\"TST\" displayName=\"Test Bible\" size=\"" + newer.Length + "\"/></M>";
            BibleDownload download = UpdateManifestParser.ParseManifest(manager, new Version(1, 0), xml).BibleDownloads.Single();

            var listener = new HttpListener();
            listener.Prefixes.Add(Host + "/");
            listener.Start();
            Task server = Serve(listener, files);
            try
            {
                var progress = new System.Collections.Concurrent.ConcurrentQueue<DownloadProgressChangedEventArgs>();
                string downloaded = FileDownloader.DownloadFile(download.Uri, download.Size, progress.Enqueue);

                Assert.Equal(newer, File.ReadAllBytes(downloaded));
                // Reports may still arrive after DownloadFile returns, so this waits up to five
                // seconds for one covering every byte; a null report is expected too.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => progress.Any(p => p != null && p.BytesReceived == newer.Length), 5000));
                Assert.Contains(null, progress);

                // Installing over 1.0.0 must leave only the new Bible in the manager and only its
                // file in the Bibles folder.
                Assert.True(manager.InstallBible(download, downloaded, out IBible installed, out string reason), reason);
                Assert.Equal(new Version(1, 1, 0), installed.Version);
                Assert.Equal(new[] { installed }, manager.InstalledBibles);
                Assert.Equal(new[] { "TST-1-1-0.xml" }, Directory.GetFiles(Path.Combine(NorbeRaSystem.ApplicationDataFolder, "Bibles")).Select(Path.GetFileName));

                FileDownloader.CleanupTempDownloadFile(downloaded);
                Assert.False(File.Exists(downloaded));

                // This callback throws on a null report; the five-second limit checks the download
                // still finishes, and awaiting surfaces any escaped exception.
                Task<string> notExpectingTheEnd = Task.Run(() => FileDownloader.DownloadFile(download.Uri, download.Size, p => Assert.NotNull(p)));
                Assert.Same(notExpectingTheEnd, await Task.WhenAny(notExpectingTheEnd, Task.Delay(5000)));
                FileDownloader.CleanupTempDownloadFile(await notExpectingTheEnd);

                // The snapshot isolates .tmp files created by the failing 404 download, which must
                // leave none behind.
                string[] temporaryFiles = Directory.GetFiles(Path.GetTempPath(), "*.tmp");
                Assert.Throws<WebException>(() => FileDownloader.DownloadFile(Host + "/dodownload.php?file=missing.xml", 10, null));
                Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.tmp").Except(temporaryFiles));
            }
            finally
            {
                // Stopping makes Serve's pending GetContextAsync throw, so awaiting the server
                // then returns.
                listener.Stop();
                await server;
            }
        }
    }
}
