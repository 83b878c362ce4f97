using System.Drawing;
using NorbeRa.Configuration;
using Xunit;

namespace NorbeRa.Tests
{
    public class RenderingTests
    {
        private static int CountPixels(Bitmap bitmap, System.Func<Color, bool> match)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (match(bitmap.GetPixel(x, y)))
                        count++;
            return count;
        }

        private static bool IsRed(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

        [Fact]
        public void Rtf2BitmapDrawsAColouredBoldWordInItsColour()
        {
            const string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\colortbl ;\red255\green0\blue0;}\pard plain \cf1\b red\b0\cf0  white\par}";
            using (var bitmap = new Bitmap(400, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                new Rtf2Bitmap(graphics, new TextOptions { FontHeight = 50 }, new RectangleF(0, 0, 400, 100)).RenderText(rtf, 0);

                Assert.True(CountPixels(bitmap, IsRed) > 20);
                Assert.True(CountPixels(bitmap, c => c.R > 200 && c.G > 200 && c.B > 200) > 20);
            }
        }
    }
}
