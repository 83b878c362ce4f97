/*
 * Exercises how settings persist. Application options round-trip through an options file in the
 * application data folder, per-user values through the current user's registry key, and alerts and
 * known multimedia paths through their own stores. Most tests write through one object and read
 * back through a fresh one, so the assertions check what reached storage rather than what stayed
 * in memory. The class is in the AppData xUnit collection, so it does not run in parallel with the
 * other tests in that collection, and Dispose removes the per-user registry tree after every test.
 * The last two tests cover file-type checks and string helpers that need no storage.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NorbeRa.BibleSupport;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using NorbeRa.Multimedia;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class OptionsTests : AppDataTest
    {
        /// <summary>
        /// This is the file LoadFromDisk reads back; the tests open it or overwrite it directly to
        /// check file sharing and damaged-file handling.
        /// </summary>
        private static string OptionsFile => Path.Combine(NorbeRaSystem.ApplicationDataFolder, "NorbeRa.opt");

        public override void Dispose()
        {
            // Per-user options are written under this key, so it is removed after each test to
            // keep values from leaking into the next one. Passing false means no exception is
            // thrown when the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\NorbeRa", false);
            base.Dispose();
        }

        [Fact]
        public void OptionsAreSavedAndLoadedWithEverySection()
        {
            // Sets one value in each section, so a section left out of saving or loading shows up
            // as a failed assertion.
            var options = new ApplicationOptions();
            options.GeneralOptions.CclLicenseNumber = "12345";
            options.BibleOptions.DefaultBible = "KJV";
            options.SongsOptions.TextOptions.FontColour = Color.Yellow;
            options.SongsOptions.TextOptions.FontStyle = FontStyle.Bold | FontStyle.Italic;
            options.SongsOptions.BackgroundOptions.Colour = Color.Navy;
            options.SongsOptions2.SongKeyColour = Color.Orange;
            options.ScripturesOptions.TextOptions.HorizontalAlignment = StringAlignment.Near;
            options.OverlayOptions.BackgroundColour = Color.FromArgb(100, 1, 2, 3);
            options.OverlayOptions.Alignment = TextAlignment.Bottom;
            options.MultimediaOptions.AutoUpdateFrequency = 9;

            // The test relies on this assignment to write the options file, because nothing else
            // saves before LoadFromDisk reads the file back.
            NorbeRaSystem.Options = options;
            ApplicationOptions loaded = ApplicationOptions.LoadFromDisk();

            Assert.Equal("12345", loaded.GeneralOptions.CclLicenseNumber);
            Assert.Equal("KJV", loaded.BibleOptions.DefaultBible);
            // Colors are compared with ToArgb because Color equality also compares the
            // known-colour name, and a colour read back from storage need not carry that name.
            Assert.Equal(Color.Yellow.ToArgb(), loaded.SongsOptions.TextOptions.FontColour.ToArgb());
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, loaded.SongsOptions.TextOptions.FontStyle);
            Assert.Equal(Color.Navy.ToArgb(), loaded.SongsOptions.BackgroundOptions.Colour.ToArgb());
            Assert.Equal(Color.Orange.ToArgb(), loaded.SongsOptions2.SongKeyColour.ToArgb());
            Assert.Equal(StringAlignment.Near, loaded.ScripturesOptions.TextOptions.HorizontalAlignment);
            // Both sides are built by FromArgb with no name, so plain equality works here and also
            // checks that the alpha of 100 survived.
            Assert.Equal(Color.FromArgb(100, 1, 2, 3), loaded.OverlayOptions.BackgroundColour);
            Assert.Equal(TextAlignment.Bottom, loaded.OverlayOptions.Alignment);
            Assert.Equal(9, loaded.MultimediaOptions.AutoUpdateFrequency);
            // This handle lets others read but not write, so the second LoadFromDisk succeeds only
            // if it opens the file for reading alone.
            using (new FileStream(OptionsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(9, ApplicationOptions.LoadFromDisk().MultimediaOptions.AutoUpdateFrequency);
        }

        [Fact]
        public void AMissingOrDamagedOptionsFileGivesDefaultsAndCloneCopiesDeeply()
        {
            // No options file exists yet, so loading falls back to the defaults, where
            // AutoUpdateFrequency is 5.
            Assert.Equal(5, ApplicationOptions.LoadFromDisk().MultimediaOptions.AutoUpdateFrequency);
            // Truncated XML must also give the defaults rather than throw.
            File.WriteAllText(OptionsFile, "<Options><MultimediaOptions>");
            Assert.Equal(5, ApplicationOptions.LoadFromDisk().MultimediaOptions.AutoUpdateFrequency);

            var options = new ApplicationOptions();
            options.OverlayOptions.Alignment = TextAlignment.Bottom;
            // Each change to the clone touches a different nested section. The asserts below check
            // that the original kept Bottom, Arial and an empty licence number, so Clone copies
            // the nested sections instead of sharing them.
            ApplicationOptions clone = options.Clone();
            clone.OverlayOptions.Alignment = TextAlignment.Top;
            clone.SongsOptions.TextOptions.FontName = "Serif";
            clone.GeneralOptions.CclLicenseNumber = "1";
            Assert.Equal(TextAlignment.Bottom, options.OverlayOptions.Alignment);
            Assert.Equal(TextAlignment.Bottom, options.Clone().OverlayOptions.Alignment);
            Assert.Equal("Arial", options.SongsOptions.TextOptions.FontName);
            Assert.Equal(string.Empty, options.GeneralOptions.CclLicenseNumber);
        }

        [Fact]
        public void PerUserSettingsAreKeptInTheRegistry()
        {
            // Everything this shared instance saves lands under the user registry key that Dispose
            // deletes.
            PerUserOptions user = PerUserOptions.Options;
            user.SaveFormBounds("Main", new[] { 10, 20, 300, 400 });
            // Three numbers are stored but read back as empty, so only bounds with four values
            // count.
            user.SaveFormBounds("Small", new[] { 10, 20, 300 });
            user.SaveSongViewColumnSelection(new[] { "Title", "Authors" });
            user.SaveSongViewColumnWidths(new[] { 120, 80 });
            user.SaveUserSearchOptions(SongSearchMode.Title | SongSearchMode.Lyrics, 2);
            user.HideDisplayWarningFlag = true;

            Assert.Equal(new[] { 10, 20, 300, 400 }, user.GetFormBounds("Main"));
            Assert.Empty(user.GetFormBounds("Small"));
            // A form that was never saved also gives an empty array, not null.
            Assert.Empty(user.GetFormBounds("Unknown"));
            Assert.Equal(new[] { "Title", "Authors" }, user.GetSongViewColumnSelection());
            Assert.Equal(new[] { 120, 80 }, user.GetSongViewColumnWidths());
            // The mode is a flags value, so the combined Title and Lyrics bits must survive
            // together.
            user.LoadUserSearchOptions(out SongSearchMode mode, out int property);
            Assert.Equal(SongSearchMode.Title | SongSearchMode.Lyrics, mode);
            Assert.Equal(2, property);
            Assert.True(user.HideDisplayWarningFlag);

            // Writes malformed values straight into the registry to test parsing. Widths are
            // stored separated by semicolons, and bounds separated by commas under the form's
            // name.
            using (RegistryKey key = NorbeRaSystem.OpenUsersRegistryKey(true))
            {
                key.SetValue("SongColumnWidths", "120;wide");
                key.SetValue("Main", "10,20,wide,400");
            }
            // Bad widths give null while bad bounds give an empty array, so callers must handle
            // both empty forms.
            Assert.Null(user.GetSongViewColumnWidths());
            Assert.Empty(user.GetFormBounds("Main"));
        }

        [Fact]
        public void TheBibleSelectionIsKeptAndReadOnlyOptionsKeepTheirValues()
        {
            // Separate instances share storage: this writable one saves each value as it is set,
            // and the ReadOnly one below reads those values back.
            var bibles = new PerUserBibleOptions();
            bibles.PrimaryBibleName = "KJV";
            bibles.SecondaryBibleName = "WEB";
            bibles.Orientation = BibleViewOrientation.Horizontal;
            bibles.OneVersePerSlide = true;

            var loaded = new PerUserBibleOptions { ReadOnly = true };
            Assert.Equal("KJV", loaded.PrimaryBibleName);
            Assert.Equal("WEB", loaded.SecondaryBibleName);
            Assert.Equal(BibleViewOrientation.Horizontal, loaded.Orientation);
            Assert.True(loaded.OneVersePerSlide);

            // Assignments to a read-only instance are ignored both in memory and in storage, as
            // the next two lines show.
            loaded.PrimaryBibleName = "ASV";
            loaded.OneVersePerSlide = false;
            Assert.Equal("KJV", loaded.PrimaryBibleName);
            // A fresh instance still sees true, which proves the false set above was never saved.
            Assert.True(new PerUserBibleOptions().OneVersePerSlide);
        }

        [Fact]
        public void AlertsAreKeptSortedOnDisk()
        {
            // LoadAlerts is called first so the adds and the removal are applied to what is
            // already on disk.
            var alerts = new AlertManager();
            alerts.LoadAlerts();
            alerts.AddAlert("Parents of Sam");
            alerts.AddAlert("Car lights on");
            alerts.AddAlert("Fire drill");
            alerts.RemoveAlert("Fire drill");

            var reloaded = new AlertManager();
            reloaded.LoadAlerts();
            // Alerts come back in sorted order rather than the order they were added, and without
            // the removed one.
            Assert.Equal(new[] { "Car lights on", "Parents of Sam" }, reloaded.Alerts);
        }

        [Fact]
        public void KnownMultimediaPathsComeBackWhileTheirFilesExist()
        {
            string kept = ContentTests.MakeImage(Scratch, "kept.png", 4, 4, Color.Red);
            string gone = ContentTests.MakeImage(Scratch, "gone.png", 4, 4, Color.Red);
            // Lists are saved per file type. The None list is saved as well, but it is never
            // returned.
            MultimediaListManager.SaveKnownPaths(new[] { kept, gone }, MultimediaFileType.Image);
            MultimediaListManager.SaveKnownPaths(new[] { kept }, MultimediaFileType.None);
            File.Delete(gone);

            // The deleted file is dropped when the paths are read back, not when they are saved.
            Assert.Equal(new[] { kept }, MultimediaListManager.GetKnownPaths(MultimediaFileType.Image));
            Assert.Empty(MultimediaListManager.GetKnownPaths(MultimediaFileType.Video));
            Assert.Empty(MultimediaListManager.GetKnownPaths(MultimediaFileType.None));
        }

        [Fact]
        public void OnlyTheConfiguredImageAndVideoTypesAreValid()
        {
            // Extension matching ignores case and any directory part, while a partial extension or
            // no extension is rejected.
            Assert.True(FileTypeValidator.IsValidType(MultimediaFileType.Image, "cross.JPG"));
            Assert.True(FileTypeValidator.IsValidType(MultimediaFileType.Video, "/media/baptism.mp4"));
            Assert.False(FileTypeValidator.IsValidType(MultimediaFileType.Image, "baptism.mp4"));
            Assert.False(FileTypeValidator.IsValidType(MultimediaFileType.Image, "cross.jp"));
            Assert.False(FileTypeValidator.IsValidType(MultimediaFileType.Image, "cross"));
        }

        [Fact]
        public void TextHelpersCleanAndReadText()
        {
            // With no arguments only the accent marks are removed; the two flags also make the
            // result lower case or upper case.
            Assert.Equal("Creme brulee", "Crème brûlée".RemoveDiacritics());
            Assert.Equal("creme", "Crème".RemoveDiacritics(true, false));
            Assert.Equal("CREME", "Crème".RemoveDiacritics(false, true));

            Assert.True("Psalm 23".EndsWithNumber(out int number));
            Assert.Equal(23, number);
            // Trailing spaces and a minus sign are accepted.
            Assert.True("Offset -12 ".EndsWithNumber(out number));
            Assert.Equal(-12, number);
            Assert.False("Psalm".EndsWithNumber(out _));
            // 3000000000 is larger than int.MaxValue (2147483647), so both oversized numbers are
            // rejected instead of wrapping around.
            Assert.False("Track 3000000000".EndsWithNumber(out _));
            Assert.False("Track 12345678901".EndsWithNumber(out _));
            Assert.False("".EndsWithNumber(out _));

            // The control character and the byte-order mark are stripped, while CR LF is kept.
            Assert.Equal("AmazingGrace\r\n", "Amazing\u0001Grace\uFEFF\r\n".CleanupString());
            Assert.Null(StringHelpers.CleanupString(null));

            Assert.False(NetworkHelpers.IsNetworkAvailable(long.MaxValue));
        }
    }
}
