/*
 * Tests schedules, quick messages, slideshows, alerts, the unlicensed overlay, live and preview
 * items and the display manager. Most tests draw onto in-memory bitmaps and then check pixels.
 * Each test starts with default options, set in the constructor, and with an empty data folder
 * from AppDataTest. MakeImage writes a PNG of one solid colour, so a single pixel shows which
 * image was drawn. Several tests save a schedule to the scratch folder and load it back to compare
 * items and settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using NorbeRa.Multimedia;
using NorbeRa.Overlays;
using NorbeRa.TextContent;
using Xunit;

namespace NorbeRa.Tests
{
    [Collection("AppData")]
    public class ContentTests : AppDataTest
    {
        public ContentTests()
        {
            // Options are static, so each test resets them here, after changes such as the alert
            // test's alignment.
            NorbeRaSystem.Options = new ApplicationOptions();
        }

        internal static string MakeImage(string folder, string name, int width, int height, Color colour)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(colour);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private Slideshow MakeSlideshow()
        {
            string folder = Path.Combine(Scratch, "Harvest");
            // Both images are 10 by 20 pixels, twice as tall as wide. They sit in a folder named
            // Harvest, which the slideshow takes as its name.
            return new Slideshow(new[] { MakeImage(folder, "red.png", 10, 20, Color.Red), MakeImage(folder, "blue.png", 10, 20, Color.Blue) });
        }

        [Fact]
        public void AScheduleOfASlideshowAndAQuickMessageSavesAndLoadsBack()
        {
            var schedule = new Schedule();
            schedule.Items.Add(MakeSlideshow());
            schedule.Items.Add(new QuickMessage("Welcome"));
            // A schedule with added items reports a change; saving clears the flag, and a loaded
            // schedule starts with no change.
            Assert.True(schedule.HasChanged);
            string file = Path.Combine(Scratch, "service.sch");

            schedule.Save(file);
            Assert.False(schedule.HasChanged);

            Schedule loaded = Schedule.Load(file);
            Assert.Equal(file, loaded.Filename);
            Assert.False(loaded.HasChanged);
            Assert.Equal(2, loaded.Items.Count);
            // The items are compared pair by pair with Equals, so each loaded item must equal the
            // item saved in its place.
            Assert.True(schedule.Items.Zip(loaded.Items, (a, b) => a.Equals(b)).All(equal => equal));

            ((QuickMessage)loaded.Items[1]).Message = "Welcome all";
            Assert.True(loaded.HasChanged);
            loaded.Items.RemoveAt(1);
            Assert.True(loaded.HasChanged);
        }

        [Fact]
        public void AScheduleItemWhoseClassIsMissingIsSkipped()
        {
            string file = Path.Combine(Scratch, "service.sch");
            var schedule = new Schedule();
            schedule.Items.Add(new QuickMessage("First"));
            schedule.Items.Add(new QuickMessage("Second"));
            schedule.Save(file);
            string text = File.ReadAllText(file);
            // The second item's type name is replaced by one that does not exist; loading must
            // skip that item and keep the first.
            int second = text.LastIndexOf("NorbeRa.TextContent.QuickMessage");
            File.WriteAllText(file, text.Remove(second, "NorbeRa.TextContent.QuickMessage".Length).Insert(second, "NorbeRa.TextContent.Gone"));

            Assert.Equal(new[] { "First" }, Schedule.Load(file).Items.Cast<QuickMessage>().Select(m => m.Message));
        }

        [Fact]
        public void AQuickMessageIsKeptOnDisk()
        {
            var message = new QuickMessage();
            // Nothing saves the message explicitly before the file is read, so changing the
            // settings is expected to write QuickMessages.txt.
            message.Options.FontHeight = 40;
            message.BackgroundOptions.Colour = Color.Navy;
            message.Message = "Tea after the service";
            string file = Path.Combine(NorbeRaSystem.ApplicationDataFolder, "QuickMessages.txt");
            string saved = File.ReadAllText(file);

            // Loading twice must give the same message and settings and leave the file's text
            // unchanged, so loading does not rewrite it.
            for (int load = 0; load < 2; load++)
            {
                QuickMessage loaded = QuickMessage.LoadQuickMessage();
                Assert.Equal(new[] { "Tea after the service" }, loaded.Items);
                Assert.Equal(40, loaded.Options.FontHeight);
                Assert.Equal(Color.Navy.ToArgb(), loaded.BackgroundOptions.Colour.ToArgb());
                Assert.Equal(saved, File.ReadAllText(file));
            }
        }

        [Fact]
        public void ASlideshowIsNamedAfterItsFolderListsItsItemsWrapsAndKeepsItsScheduleForm()
        {
            Slideshow slideshow = MakeSlideshow();
            Assert.Equal("Harvest", slideshow.Name);
            Assert.Equal(2, slideshow.ItemCount);
            // Before the mode is set to Manual, Items is a single entry: the folder name, then
            // each file name on its own indented line.
            Assert.Equal(new[] { "Harvest\r\n    red.png\r\n    blue.png" }, slideshow.Items);

            // Update moves to the next image and wraps from the last one, index 1, back to 0.
            slideshow.Update();
            Assert.Equal(1, slideshow.SelectedItem);
            slideshow.Update();
            Assert.Equal(0, slideshow.SelectedItem);

            slideshow.UpdateMode = AutoUpdateMode.Manual;
            int updates = 0;
            slideshow.ContentUpdated += (s, e) => updates++;
            slideshow.UpdateInterval = 50;
            // In Manual mode, Update raises ContentUpdated once but keeps the selection at 0, and
            // no timed update comes during the 300 ms wait, although the interval is 50 ms.
            slideshow.Update();
            System.Threading.Thread.Sleep(300);
            Assert.Equal(0, slideshow.SelectedItem);
            Assert.Equal(1, updates);
            Assert.Equal(new[] { "red.png", "blue.png" }, slideshow.Items);
            slideshow.UpdateMode = AutoUpdateMode.Dual;
            // Once the mode is Dual, more updates must arrive within two seconds at the 50 ms
            // interval.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => updates > 1, 2000));
            slideshow.UpdateMode = AutoUpdateMode.Manual;

            var schedule = new Schedule();
            schedule.Items.Add(slideshow);
            schedule.Save(Path.Combine(Scratch, "service.sch"));
            var loaded = (Slideshow)Schedule.Load(Path.Combine(Scratch, "service.sch")).Items.Single();
            Assert.Equal(slideshow.Paths, loaded.Paths);
            Assert.Equal("Harvest", loaded.Name);
            Assert.Equal(AutoUpdateMode.Manual, loaded.UpdateMode);
            Assert.Equal(50, loaded.UpdateInterval);
            loaded.Dispose();
            slideshow.Dispose();
        }

        [Fact]
        public void ASlideshowDrawsTheSelectedImageInItsAspectRatio()
        {
            Slideshow slideshow = MakeSlideshow();
            using (var bitmap = new Bitmap(100, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                slideshow.DrawToImage(graphics, new Dictionary<string, object>());
                // An image with a 1:2 ratio fitted into 100 by 100 while keeping its ratio is
                // narrower than the bitmap: the centre pixel at x 50 is red, and x 10 stays
                // transparent.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 50).ToArgb());
                Assert.Equal(0, bitmap.GetPixel(10, 50).A);

                slideshow.SelectedItem = 1;
                slideshow.DrawToImage(graphics, new Dictionary<string, object>());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(50, 50).ToArgb());

                var empty = new Slideshow(new string[0]);
                int updates = 0;
                empty.ContentUpdated += (s, e) => updates++;
                // An empty slideshow draws without error, and its Update still raises
                // ContentUpdated once.
                empty.DrawToImage(graphics, new Dictionary<string, object>());
                empty.Update();
                Assert.Equal(1, updates);
            }
        }

        [Theory]
        [InlineData(TextAlignment.Top, 5, 100)]
        [InlineData(TextAlignment.Bottom, 295, 100)]
        public void AnAlertScrollsItsMessageLeftOnItsBand(int alignment, int bandRow, int clearRow)
        {
            // Row 5 lies in a band at the top and row 295 in a band at the bottom of the 300-pixel
            // bitmap; row 100 stays clear in both cases.
            NorbeRaSystem.Options.OverlayOptions.Alignment = alignment;
            var alert = new Alert();
            Assert.True(alert.AddMessage("Car HX12 has its lights on"));
            Assert.True(alert.AddMessage("A child is waiting at the door"));
            // Adding a message that is already held returns false; the newest message is listed
            // first.
            Assert.False(alert.AddMessage("A child is waiting at the door"));
            Assert.Equal(new[] { "A child is waiting at the door", "Car HX12 has its lights on" }, alert.AllMessages);

            var state = new Dictionary<string, object>();
            var lefts = new List<float>();
            for (int tick = 0; tick < 20; tick++)
            {
                using (var bitmap = new Bitmap(400, 300))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                        alert.DrawToImage(graphics, state);
                    // The scrolling rectangle kept in state gives the message's left edge at each
                    // of the 20 ticks.
                    lefts.Add(((RectangleF)state[Alert.AlertScrollingRectName]).Left);
                    if (tick < 19)
                        continue;
                    // Only the last tick is checked: the band has the overlay background's alpha,
                    // row 100 is clear, and a light text pixel lies within the band's 30 rows.
                    Assert.Equal(NorbeRaSystem.Options.OverlayOptions.BackgroundColour.A, bitmap.GetPixel(2, bandRow).A);
                    Assert.Equal(0, bitmap.GetPixel(2, clearRow).A);
                    int textTop = alignment == TextAlignment.Top ? 0 : 270;
                    Assert.Contains(Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(textTop, 30).Select(y => bitmap.GetPixel(x, y))), c => c.R > 200 && c.G > 200 && c.B > 200);
                }
            }
            // The left edge never moves right from one tick to the next and ends left of where it
            // started, so the message scrolls to the left.
            Assert.Equal(lefts.OrderByDescending(left => left), lefts);
            Assert.True(lefts.Last() < lefts.First());
        }

        [Fact]
        public void AnAlertDrawsEachMessageOfTheSameSizeAndEqualsOnlyTheSameMessages()
        {
            var alert = new Alert();
            alert.AddMessage("Room 12");
            alert.AddMessage("Room 21");
            Func<int, List<Color>> draw = selected =>
            {
                alert.SelectedItem = selected;
                // Setting the scrolling flag and a rectangle at x 100 in advance fixes where the
                // text is drawn, so the two messages, each seven characters long, can be compared
                // pixel by pixel along row 15.
                var state = new Dictionary<string, object> { { Alert.AlertScrollingFlagName, true }, { Alert.AlertScrollingRectName, new RectangleF(100, 0, 0, 0) } };
                using (var bitmap = new Bitmap(400, 300))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                        alert.DrawToImage(graphics, state);
                    return Enumerable.Range(0, 400).Select(x => bitmap.GetPixel(x, 15)).ToList();
                }
            };
            Assert.NotEqual(draw(0), draw(1));

            var other = new Alert();
            other.AddMessage("Room 12");
            other.AddMessage("Room 13");
            // Alerts with different messages are not equal, while a clone equals the alert it was
            // cloned from.
            Assert.False(alert.Equals(other));
            Assert.True(alert.Equals((IContentItem)alert.Clone()));
        }

        [Fact]
        public void TheUnlicensedOverlayDrawsItsText()
        {
            using (var bitmap = new Bitmap(400, 300))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    new InvalidLicenseOverlay().DrawToImage(graphics, new Dictionary<string, object>());
                bool drawn = false;
                for (int x = 0; x < 400 && !drawn; x++)
                    for (int y = 0; y < 300 && !drawn; y++)
                        drawn = bitmap.GetPixel(x, y).R > 200 && bitmap.GetPixel(x, y).G < 100;
                Assert.True(drawn);
            }
        }

        [Fact]
        public void LiveAndPreviewItemsKeepAClone()
        {
            var message = new QuickMessage("Notices");
            IContentItem announcedLive = null, announcedPreview = null;
            EventHandler<ContentItemChangedEventArgs> live = (s, e) => announcedLive = e.ContentItem;
            EventHandler<ContentItemChangedEventArgs> preview = (s, e) => announcedPreview = e.ContentItem;
            NorbeRaSystem.CurrentLiveItemChanged += live;
            NorbeRaSystem.CurrentPreviewItemChanged += preview;
            try
            {
                // The change events pass on the item that was set, but the properties then hold a
                // different object that is equal to it.
                NorbeRaSystem.CurrentLiveItem = message;
                NorbeRaSystem.CurrentPreviewItem = message;
            }
            finally
            {
                NorbeRaSystem.CurrentLiveItemChanged -= live;
                NorbeRaSystem.CurrentPreviewItemChanged -= preview;
            }

            Assert.Same(message, announcedLive);
            Assert.Same(message, announcedPreview);
            Assert.NotSame(message, NorbeRaSystem.CurrentLiveItem);
            Assert.NotSame(message, NorbeRaSystem.CurrentPreviewItem);
            Assert.True(message.Equals(NorbeRaSystem.CurrentLiveItem));
            Assert.True(message.Equals(NorbeRaSystem.CurrentPreviewItem));
        }

        [Fact]
        public void TheDisplayManagerListsTheScreens()
        {
            IDisplay display = new WindowsFormsDisplayManager().Displays.First();
            Screen screen = Screen.AllScreens.First();

            Assert.Equal(Screen.AllScreens.Length, new WindowsFormsDisplayManager().Displays.Count);
            // Displays are numbered from 1 in screen order, and ToString reads "Screen 1 (primary,
            // W x H)", with "primary, " only on the primary screen.
            Assert.Equal(1, display.Index);
            Assert.Equal(screen.DeviceName, display.DeviceName);
            Assert.Equal(string.Format("Screen 1 ({0}{1} x {2})", screen.Primary ? "primary, " : "", screen.Bounds.Width, screen.Bounds.Height), display.ToString());
        }
    }
}
