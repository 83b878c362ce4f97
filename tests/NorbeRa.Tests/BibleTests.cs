/*
 * Tests BibleManager against Bibles written by WriteBible. Each verse text names its own book,
 * chapter and verse, so a lookup's result shows exactly which verses it read. The tests cover
 * looking up passages, loading at start from the user and working folders, and installing,
 * replacing and uninstalling by the version in the file name. They also cover zipped Bibles, files
 * that are not Bibles, and a protected Bible that stays locked without a licence.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using NorbeRa.BibleSupport;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class BibleTests : AppDataTest
    {
        private static string UserBibles => Path.Combine(NorbeRaSystem.ApplicationDataFolder, "Bibles");

        /// <summary>
        /// Fills the reference from the Bible, checks that the reference records that Bible, and
        /// gives each verse as text such as "Genesis 2:3 G2:3".
        /// </summary>
        private static string[] Read(IBible bible, ScriptureReference reference)
        {
            bible.PopulateScriptureReference(reference);
            Assert.Same(bible, reference.Bible);
            return reference.Verses.Select(v => v.ToString()).ToArray();
        }

        [Fact]
        public void AnInstalledBibleLooksUpAPassageAcrossAChapterBoundary()
        {
            string file = WriteBible("TST-1-0-0.xml", "TST", "Test Bible");
            var manager = new BibleManager();

            Assert.True(manager.InstallBible(file, out IBible bible, out string reason), reason);

            BibleBook genesis = BibleBook.Books[0];
            // The passage 1:30 to 2:2 crosses a chapter boundary: it runs to 1:31, the last verse
            // the book table gives chapter 1, and then starts chapter 2.
            Assert.Equal(new[] { "Genesis 1:30 G1:30", "Genesis 1:31 G1:31", "Genesis 2:1 G2:1", "Genesis 2:2 G2:2" },
                Read(bible, new ScriptureReference(genesis, 1, 30, genesis, 2, 2)));
        }

        [Fact]
        public void PassagesEndWhereTheBookVerseCountsSayAndMissingVersesAreEmpty()
        {
            var manager = new BibleManager();
            manager.InstallBible(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), out IBible bible, out _);
            BibleBook genesis = BibleBook.Books[0], exodus = BibleBook.Books[1];

            Assert.Equal(new[] { "Genesis 2:3 G2:3" }, Read(bible, new ScriptureReference(genesis, 2, 3, genesis, 2, 3)));
            Assert.Equal(new[] { "Genesis 2:24 G2:24", "Genesis 2:25 G2:25" }, Read(bible, new ScriptureReference(genesis, 2, 24, genesis, 2, 25)));
            // Genesis 50:26 lies beyond the file's two chapters, so its text is empty, yet the
            // passage still goes on into Exodus 1:1, which the file has.
            Assert.Equal(new[] { "Genesis 50:26 ", "Exodus 1:1 E1:1" }, Read(bible, new ScriptureReference(genesis, 50, 26, exodus, 1, 1)));

            BibleBook revelation = BibleBook.Books[65];
            Assert.Equal(66, BibleBook.Books.Count);
            Assert.Equal(22, revelation.Chapters);
            Assert.Null(BibleBook.NextBook(revelation));
            // Revelation is the 66th and last book, with 22 chapters. Its last verse exists in the
            // book table but not in the file, so that verse reads as empty.
            Assert.Equal(new[] { "Revelation 22:21 " }, Read(bible, new ScriptureReference(revelation, 22, 21, revelation, 22, 21)));
        }

        [Fact]
        public void BiblesAreLoadedFromTheUserAndWorkingFoldersAtStart()
        {
            Directory.CreateDirectory(UserBibles);
            File.Copy(WriteBible("ONE-1-0-0.xml", "ONE", "First"), Path.Combine(UserBibles, "ONE-1-0-0.xml"));
            string working = Path.Combine(Directory.GetCurrentDirectory(), "Bibles");
            // The working folder's Bibles folder is removed afterwards only if this test created
            // it.
            bool madeWorking = !Directory.Exists(working);
            Directory.CreateDirectory(working);
            string workingFile = Path.Combine(working, "TWO-1-0-0.xml");
            File.Copy(WriteBible("TWO-1-0-0.xml", "TWO", "Second"), workingFile);
            try
            {
                var manager = new BibleManager();
                // The Bible from the user folder and the one from the working folder are both
                // listed; GetBible("two") still finds the Bible named TWO.
                Assert.Equal(new[] { "First", "Second" }, manager.InstalledBibles.Select(b => b.DisplayName));
                Assert.Equal("TWO", manager.GetBible("two").Name);
                Assert.Null(manager.GetBible("three"));
            }
            finally
            {
                File.Delete(workingFile);
                if (madeWorking)
                    Directory.Delete(working);
            }
        }

        [Fact]
        public void InstallingRefusesTheSameVersionReplacesAnOlderOneAndUninstallRemovesIt()
        {
            var manager = new BibleManager();
            Assert.True(manager.InstallBible(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), out _, out _));

            Assert.False(manager.InstallBible(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), out _, out string reason));
            Assert.Equal("The Test Bible is already installed.", reason);

            // TST-1-1-0.xml names version 1.1.0 of TST, so TST counts as installed at an earlier
            // version, and current gives the installed file, version 1.0.0.
            Assert.True(manager.IsBibleInstalled("TST-1-1-0.xml", out IBible installed, out bool earlier, out string current));
            Assert.True(earlier);
            Assert.Equal("TST-1-0-0.xml", current);
            Assert.False(manager.IsBibleInstalled("NEW-1-0-0.xml", out _, out _, out _));

            Assert.True(manager.InstallBible(WriteBible("TST-1-1-0.xml", "TST", "Test Bible"), out IBible newer, out _));
            Assert.Equal(new Version(1, 1, 0), newer.Version);
            Assert.Equal(new[] { newer }, manager.InstalledBibles);
            // Installing the newer version replaced the older file, leaving one copy in the user
            // folder.
            Assert.Equal(new[] { "TST-1-1-0.xml" }, Directory.GetFiles(UserBibles).Select(Path.GetFileName));
            Assert.True(manager.InstallBible(WriteBible("ABC-1-0-0.xml", "ABC", "Another Bible"), out IBible another, out _));
            // ABC, although installed later, comes first in the list.
            Assert.Equal(new[] { another, newer }, manager.InstalledBibles);
            Assert.True(manager.UninstallBible(another));

            Assert.True(manager.UninstallBible(newer));
            Assert.Empty(manager.InstalledBibles);
            Assert.Empty(Directory.GetFiles(UserBibles));
            Assert.False(manager.UninstallBible(newer));
        }

        [Fact]
        public void AZippedBibleReadsLikeItsXmlAndAFileThatIsNotABibleLeavesNoCopy()
        {
            string zip = Path.Combine(Scratch, "ZIP-1-0-0.zip");
            using (var archive = new ZipFile())
            {
                // An empty folder name puts the XML at the root of the archive.
                archive.AddFile(WriteBible("ZIP-1-0-0.xml", "ZIP", "Zipped"), "");
                archive.Save(zip);
            }
            var manager = new BibleManager();

            Assert.True(manager.InstallBible(zip, out IBible bible, out _));
            Assert.Equal("Zipped", bible.DisplayName);
            Assert.Equal("Public domain", bible.CopyrightRTF);
            Assert.Equal(new[] { "Exodus 1:2 E1:2" }, Read(bible, new ScriptureReference(BibleBook.Books[1], 1, 2, BibleBook.Books[1], 1, 2)));

            string notABible = Path.Combine(Scratch, "BAD-1-0-0.xml");
            File.WriteAllText(notABible, "<songs/>");
            Assert.Throws<InvalidBibleFileException>(() => manager.InstallBible(notABible, out _, out _));
            Assert.False(File.Exists(Path.Combine(UserBibles, "BAD-1-0-0.xml")));
        }

        /// <summary>
        /// A protected Bible definition for licence LOCKED that records whether it was asked to
        /// decrypt; Decrypt only opens the file, since the test file is plain XML.
        /// </summary>
        private sealed class ProtectedBible : IProtectedBible
        {
            public bool Decrypted;
            public string LicenseId => "LOCKED";
            public BibleDecryptionRecord DecryptionRecord => new BibleDecryptionRecord();
            public Stream Decrypt(string path)
            {
                Decrypted = true;
                return File.OpenRead(path);
            }
        }

        [Fact]
        public void ALicensedBibleStaysLockedWithoutALicence()
        {
            var definition = new ProtectedBible();
            BibleManager.AddProtectedBibleDefinition(definition);
            string esb = Path.Combine(Scratch, "LOCKED-1-0-0.esb");
            File.Copy(WriteBible("LOCKED-1-0-0.xml", "LOCKED", "Locked"), esb);
            Directory.CreateDirectory(UserBibles);
            // A copy of the locked file is placed in the user folder under the name OTHER, next to
            // a plain TST Bible.
            File.Copy(esb, Path.Combine(UserBibles, "OTHER-1-0-0.esb"));
            File.Copy(WriteBible("TST-1-0-0.xml", "TST", "Test Bible"), Path.Combine(UserBibles, "TST-1-0-0.xml"));

            var manager = new BibleManager();
            Assert.Equal(new[] { "Test Bible" }, manager.InstalledBibles.Select(b => b.DisplayName));
            Assert.Throws<InvalidBibleFileException>(() => manager.InstallBible(esb, out _, out _));
            // Decrypt was never called, so the missing licence stopped the install before the file
            // was read.
            Assert.False(definition.Decrypted);
            Assert.False(File.Exists(Path.Combine(UserBibles, "LOCKED-1-0-0.esb")));
        }
    }
}
