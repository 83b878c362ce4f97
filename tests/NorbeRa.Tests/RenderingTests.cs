/*
 * Checks the drawing helpers by rendering into bitmaps and inspecting the pixels. Rtf2Bitmap is
 * tested for RTF colour, styles, line breaks, tabs and wrapping, Text2Bitmap for outlined and
 * shadowed text, and the tests also cover the Blur extension and solid-colour and picture
 * backgrounds with BackgroundOptions. Every test renders through Draw, and most then collect
 * matches with Pixels. The colour thresholds are loose so antialiased edges still count. The class
 * is not in the AppData collection and makes its own temporary folder where it needs files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NorbeRa.Backgrounds;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using Xunit;

namespace NorbeRa.Tests
{
    public class RenderingTests
    {
        /// <summary>
        /// The caller owns the returned bitmap and disposes it, while the Graphics is disposed
        /// before the bitmap is returned.
        /// </summary>
        private static Bitmap Draw(int width, int height, Action<Graphics> draw)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
                draw(graphics);
            return bitmap;
        }

        /// <summary>
        /// Scans column by column (x outer, y inner), so two lists are equal only when the same
        /// pixels match in the same order; the style test compares lists this way.
        /// </summary>
        private static List<Point> Pixels(Bitmap bitmap, Func<Color, bool> match)
        {
            var found = new List<Point>();
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (match(bitmap.GetPixel(x, y)))
                        found.Add(new Point(x, y));
            return found;
        }

        /// <summary>
        /// The thresholds accept antialiased red or blue rather than exact colours.
        /// </summary>
        private static bool IsRed(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

        private static bool IsBlue(Color c) => c.B > 200 && c.R < 60 && c.G < 60;

        [Fact]
        public void Rtf2BitmapDrawsAColouredBoldWordInItsColourAndKeepsLineBreaksAndTabs()
        {
            // Colour table entry 1 is red, so \cf1 draws the bold word in red, and the test
            // expects white pixels from the unstyled word.
            const string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\colortbl ;\red255\green0\blue0;}\pard plain \cf1\b red\b0\cf0  white\par}";
            using (Bitmap bitmap = Draw(400, 100, g => new Rtf2Bitmap(g, new TextOptions { FontHeight = 50 }, new RectangleF(0, 0, 400, 100)).RenderText(rtf, 0)))
            {
                Assert.True(Pixels(bitmap, IsRed).Count > 20);
                Assert.True(Pixels(bitmap, c => c.R > 200 && c.G > 200 && c.B > 200).Count > 20);
            }

            // Measures the bounding box of the ink in pixels: a line break should more than double
            // the height, and a tab should be wider than a space.
            Func<string, Size> inkSize = text =>
            {
                using (Bitmap bitmap = Draw(400, 200, g => new Rtf2Bitmap(g, new TextOptions { FontHeight = 40 }, new RectangleF(0, 0, 400, 200)).RenderText(text, 0)))
                {
                    List<Point> ink = Pixels(bitmap, c => c.A > 128);
                    return new Size(ink.Max(p => p.X) - ink.Min(p => p.X), ink.Max(p => p.Y) - ink.Min(p => p.Y));
                }
            };
            Assert.True(inkSize(@"{\rtf1 Word\line Word\par}").Height > 2 * inkSize(@"{\rtf1 Word\par}").Height);
            Assert.True(inkSize(@"{\rtf1 A\tab B\par}").Width > inkSize(@"{\rtf1 A B\par}").Width);
        }

        [Fact]
        public void Rtf2BitmapWrapsABlockThatDoesNotFitWholeAndBreaksAWordWiderThanTheLine()
        {
            // Near alignments pin the text to the top-left so ink positions can be compared
            // between renders.
            var options = new TextOptions { FontHeight = 10, WrapText = true, HorizontalAlignment = StringAlignment.Near, VerticalAlignment = StringAlignment.Near };
            Func<string, List<Point>> ink = rtf =>
            {
                using (Bitmap bitmap = Draw(200, 400, g => new Rtf2Bitmap(g, options, new RectangleF(0, 0, 200, 400)).RenderText(rtf, 0)))
                    return Pixels(bitmap, c => c.A > 128);
            };
            Func<IEnumerable<Point>, int> width = points => points.Max(p => p.X) - points.Min(p => p.X);

            List<Point> wrapped = ink(@"{\rtf1 Amazed {\b heart}\par}");
            // This is halfway between the top and bottom ink, so ink below it belongs to the
            // second line.
            int middle = (wrapped.Min(p => p.Y) + wrapped.Max(p => p.Y)) / 2;
            // The second line must be as wide as the bold "heart" alone, within one pixel, so the
            // bold block moves whole to the next line rather than splitting.
            Assert.InRange(width(wrapped.Where(p => p.Y > middle)) - width(ink(@"{\rtf1 {\b heart}\par}")), -1, 1);

            List<Point> broken = ink(@"{\rtf1 Amazed supercalifragilisticexpialidocious\par}");
            // The over-long word is broken inside the 200-pixel width, so its ink spans more than
            // 100 pixels of height.
            Assert.True(broken.Max(p => p.X) < 200);
            Assert.True(broken.Max(p => p.Y) - broken.Min(p => p.Y) > 100);
        }

        [Fact]
        public void Rtf2BitmapDrawsEachPartWithItsStyles()
        {
            // Six words separated by empty paragraphs: plain, bold, italic, underline, strike and
            // blue. The second RenderText argument picks which part is drawn.
            const string rtf = @"{\rtf1\ansi{\colortbl ;\red0\green0\blue255;}\pard Word\par\par\b Word\b0\par\par\i Word\i0\par\par\ul Word\ulnone\par\par\strike Word\strike0\par\par\cf1 Word\cf0\par}";
            var parts = Enumerable.Range(0, 6)
                .Select(part => Draw(200, 60, g => new Rtf2Bitmap(g, new TextOptions { FontHeight = 60 }, new RectangleF(0, 0, 200, 60)).RenderText(rtf, part)))
                .ToList();

            List<Point> plain = Pixels(parts[0], c => c.A > 128);
            Assert.NotEmpty(plain);
            Assert.Empty(Pixels(parts[0], IsBlue));
            // Each style changes which pixels are inked compared with the plain text.
            for (int styled = 1; styled < 5; styled++)
                Assert.NotEqual(plain, Pixels(parts[styled], c => c.A > 128));
            Assert.True(Pixels(parts[5], IsBlue).Count > 20);

            // Bold set in TextOptions rather than in the RTF must still add over 20% more ink to
            // part 0.
            using (Bitmap bold = Draw(200, 60, g => new Rtf2Bitmap(g, new TextOptions { FontHeight = 60, FontStyle = FontStyle.Bold }, new RectangleF(0, 0, 200, 60)).RenderText(rtf, 0)))
                Assert.True(Pixels(bold, c => c.A > 128).Count > plain.Count * 1.2);
        }

        [Fact]
        public void Text2BitmapKeepsTextInsideItsBoundsWithOutlineAndShadow()
        {
            // The outline is red, the shadow blue and the fill white, so each layer can be found
            // by its colour.
            var options = new TextOptions { FontHeight = 40, Outline = true, OutlineColour = Color.Red, OutlineWidth = 2, Shadow = true, ShadowColour = Color.Blue, ShadowWidth = 2 };
            var bounds = new Rectangle(100, 50, 200, 100);
            using (Bitmap bitmap = Draw(400, 300, g => new Text2Bitmap(g, options, bounds).RenderText("Amazing grace")))
            {
                List<Point> ink = Pixels(bitmap, c => c.A > 0);
                Assert.NotEmpty(ink);
                // Allows 6 pixels past the bounds on every side for the spread of the outline and
                // the shadow.
                Rectangle allowed = Rectangle.Inflate(bounds, 6, 6);
                Assert.All(ink, p => Assert.True(allowed.Contains(p), p.ToString()));
                Assert.NotEmpty(Pixels(bitmap, IsRed));
                Assert.NotEmpty(Pixels(bitmap, IsBlue));
                Assert.NotEmpty(Pixels(bitmap, c => c.R > 200 && c.G > 200 && c.B > 200));
            }

            // With default TextOptions, the DrawString extension draws no red outline and no blue
            // shadow.
            using (Bitmap bitmap = Draw(400, 300, g => g.DrawString("Grace", new Font("DejaVu Sans", 30), bounds, new TextOptions())))
            {
                Assert.NotEmpty(Pixels(bitmap, c => c.R > 200 && c.G > 200 && c.B > 200));
                Assert.Empty(Pixels(bitmap, IsRed));
                Assert.Empty(Pixels(bitmap, IsBlue));
            }
        }

        [Fact]
        public void BlurSmoothsAnEdge()
        {
            using (Bitmap bitmap = Draw(40, 40, g => { g.Clear(Color.Black); g.FillRectangle(Brushes.White, 20, 0, 20, 40); }))
            {
                // With radius 3 at the edge at x=20, pixels 19 and 20 turn grey, while x=5 and
                // x=35 are out of reach and stay pure black and pure white.
                bitmap.Blur(new Rectangle(0, 0, 40, 40), 3);
                Assert.InRange(bitmap.GetPixel(19, 20).R, 30, 225);
                Assert.InRange(bitmap.GetPixel(20, 20).R, 30, 225);
                Assert.Equal(0, bitmap.GetPixel(5, 20).R);
                Assert.Equal(255, bitmap.GetPixel(35, 20).R);
            }

            using (Bitmap bitmap = Draw(40, 40, g => { g.Clear(Color.Black); g.FillRectangle(Brushes.White, 10, 0, 30, 40); }))
            {
                // The blur is limited to x<20, so the edge at x=10 softens, x=2 stays black and
                // x=30, outside the rectangle, stays white.
                bitmap.Blur(new Rectangle(0, 0, 20, 40), 3);
                Assert.InRange(bitmap.GetPixel(10, 20).R, 30, 225);
                Assert.Equal(0, bitmap.GetPixel(2, 20).R);
                Assert.Equal(255, bitmap.GetPixel(30, 20).R);
            }
        }

        [Fact]
        public void BackgroundsFillWithTheirColourOrPicture()
        {
            using (Bitmap bitmap = Draw(50, 50, g => new SolidColourBackground(Color.Green).DrawToImage(g, null)))
                Assert.Equal(Color.Green.ToArgb(), bitmap.GetPixel(25, 25).ToArgb());

            // A GUID-named folder under the temp path, deleted with its contents in the finally
            // block.
            string folder = Path.Combine(Path.GetTempPath(), "NorbeRaTests-" + Guid.NewGuid().ToString("N"));
            string picture = ContentTests.MakeImage(folder, "sky.png", 10, 10, Color.Blue);
            try
            {
                // The 10x10 picture must cover the whole 50x40 target, which is checked at
                // opposite corners.
                using (Bitmap bitmap = Draw(50, 40, g => new ImageBackground(picture).DrawToImage(g, null)))
                {
                    Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(47, 37).ToArgb());
                }
                // A missing picture draws nothing, and every pixel stays transparent.
                using (Bitmap bitmap = Draw(50, 40, g => new ImageBackground(Path.Combine(folder, "missing.png")).DrawToImage(g, null)))
                    Assert.Empty(Pixels(bitmap, c => c.A > 0));

                var options = new BackgroundOptions();
                // Setting a picture path switches the type to Picture, and Clone keeps both the
                // path and an equal hash code.
                options.PicturePath = picture;
                Assert.Equal(BackgroundType.Picture, options.Type);
                Assert.IsType<ImageBackground>(options.DefaultBackground);
                Assert.Equal(picture, options.Clone().PicturePath);
                Assert.Equal(options.GetHashCode(), options.Clone().GetHashCode());

                // Setting a colour switches back to SolidColour and clears the picture path.
                options.Colour = Color.Green;
                Assert.Equal(BackgroundType.SolidColour, options.Type);
                Assert.Null(options.PicturePath);
                Assert.Equal(Color.Green, ((SolidColourBackground)options.DefaultBackground).Colour);

                // A path to a missing file is not taken as a picture: the type stays SolidColour
                // and the default background becomes black instead of the earlier green.
                options.PicturePath = Path.Combine(folder, "missing.png");
                Assert.Equal(BackgroundType.SolidColour, options.Type);
                Assert.Equal(Color.Black, ((SolidColourBackground)options.DefaultBackground).Colour);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
