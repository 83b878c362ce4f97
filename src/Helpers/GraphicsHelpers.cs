/*
 * Extension methods for System.Drawing bitmaps and graphics surfaces, covering an in-place blur,
 * styled text drawing and aspect-preserving image placement. Blur runs a box blur in two passes: a
 * horizontal pass writes averaged channels into temporary arrays, then a vertical pass over those
 * arrays writes the result back into the locked bitmap. DrawString turns text into a GraphicsPath
 * and paints it from TextOptions in a fixed order: shadow first, then the outline stroke, then the
 * fill. DrawImageInCorrectAspectRatio sizes the image from the visible clip height, can optionally
 * enlarge it to cover the width, and centres it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace NorbeRa.Helpers {
    public static class GraphicsHelpers {
        public static unsafe void Blur(this Bitmap bitmap, Rectangle bounds, int radius) {
            // No point in blurring with a radius less than 2.
            if (radius < 2) {
                return;
            }

            // Lock the bits so we can work with them.
            BitmapData srcData = bitmap.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            // Create our pointer that will point to our individual colour components.
            int* pixel = (int*) srcData.Scan0;
            int width = srcData.Width;
            int height = srcData.Height;
            // Stride is a byte count per locked scan line, so dividing by 4 gives 32-bit pixels
            // per line; pixel addresses use it, while the temp arrays are packed by width.
            int stride = srcData.Stride / 4;

            // Get the indexes of the last pixels along the x and y.
            int lastX = width - 1;
            int lastY = height - 1;

            int total = width * height;
            int diameter = radius + radius + 1;

            // Create our arrays.
            int[] tempR = new int[total];
            int[] tempG = new int[total];
            int[] tempB = new int[total];
            // Both passes share these arrays, so they are sized for the longer of the two
            // dimensions.
            int[] enteringIndices = new int[Math.Max(width, height)];
            int[] leavingIndices = new int[Math.Max(width, height)];
            int[] lookup = new int[256 * diameter];

            // Precomputes sum / diameter for every possible window sum. A window holds at most
            // diameter values of 255, so the largest index is 255 * diameter, which is still
            // inside the table; with radius 2, a sum of 500 maps to 100.
            for (int i = 0; i < 256 * diameter; i++) {
                lookup[i] = i / diameter;
            }

            // Read pixels.
            for (int n = 0, y = 0; y < srcData.Height; y++) {
                int sumR = 0;
                int sumG = 0;
                int sumB = 0;

                // Initialise with the first values in the row i.e. each pixel 
                // to the left of the image.
                for (int x = -radius; x <= radius; x++) {
                    // Offsets are clamped to the row, so out-of-range pixels repeat the edge
                    // pixel; with radius 2, pixel 0 is counted three times, then pixels 1 and 2
                    // once each.
                    pixel = ((int*)srcData.Scan0) + (y * stride + Math.Min(lastX, Math.Max(x, 0)));
                    sumR += (*pixel & 0xFF0000) >> 16;
                    sumG += (*pixel & 0xFF00) >> 8;
                    sumB += *pixel & 0xFF;
                }

                // For each pixel along the x axis convolve the pixels in the row.
                for (int x = 0; x < srcData.Width; x++) {
                    tempR[n] = lookup[sumR];
                    tempG[n] = lookup[sumG];
                    tempB[n] = lookup[sumB];

                    // The window offsets are the same for every row, so they are filled on the
                    // first row only and reused afterwards.
                    if (y == 0) {
                        enteringIndices[x] = Math.Min(x + radius + 1, lastX);
                        leavingIndices[x] = Math.Max(x - radius, 0);
                    }

                    int p1 = *(((int*)srcData.Scan0) + (y * stride) + enteringIndices[x]);
                    int p2 = *(((int*)srcData.Scan0) + (y * stride) + leavingIndices[x]);

                    // Each channel is masked before subtracting, so the difference is an exact
                    // multiple of the shift and the arithmetic shift keeps its sign when the
                    // leaving pixel is brighter.
                    sumR += ((p1 & 0xFF0000) - (p2 & 0xFF0000)) >> 16;
                    sumG += ((p1 & 0xFF00) - (p2 & 0xFF00)) >> 8;
                    sumB += (p1 & 0xFF) - (p2 & 0xFF);
                    n++;
                }
            }

            // Read pixels column by column, point by point.
            for (int x = 0; x < width; x++) {
                int sumR = 0;
                int sumG = 0;
                int sumB = 0;

                // Initialise with the first values in the column i.e. each pixel 
                // to the top of the image.
                int yp = -radius * width;
                for (int y = -radius; y <= radius; y++) {
                    int n = Math.Max(0, yp) + x;
                    sumR += tempR[n];
                    sumG += tempG[n];
                    sumB += tempB[n];
                    yp += width;
                }

                // For each pixel along the y axis convolve the pixels in the column.
                int n2 = x;
                for (int y = 0; y < height; y++) {
                    pixel = ((int*)srcData.Scan0) + n2;
                    *pixel = unchecked((int)0xFF000000) | (lookup[sumR] << 16) | (lookup[sumG] << 8) | lookup[sumB];

                    if (x == 0) {
                        // This overwrites the horizontal offsets with row offsets premultiplied by
                        // width, which matches how the temp arrays are laid out.
                        enteringIndices[y] = Math.Min(y + radius + 1, lastY) * width;
                        leavingIndices[y] = Math.Max(y - radius, 0) * width;
                    }

                    int i1 = x + enteringIndices[y];
                    int i2 = x + leavingIndices[y];

                    sumR += tempR[i1] - tempR[i2];
                    sumG += tempG[i1] - tempG[i2];
                    sumB += tempB[i1] - tempB[i2];
                    // The output pointer advances by stride rather than width, because it walks
                    // the locked bitmap and not the packed temp arrays.
                    n2 += stride;
                }
            }

            bitmap.UnlockBits(srcData);
        }

        public static void DrawString(this Graphics graphics, string text, Font font, RectangleF bounds, Configuration.TextOptions options) {
            // A null brush makes the full overload create a brush from FontColour and dispose it
            // afterwards.
            DrawString(graphics, text, font, bounds, options, null, StringFormat.GenericDefault);
        }

        public static void DrawString(this Graphics graphics, string text, Font font, RectangleF bounds, Configuration.TextOptions options, Brush foreground, StringFormat format) {
            // These settings are written into the caller's StringFormat, so the passed object is
            // changed by the call.
            format.Alignment = options.HorizontalAlignment;
            format.LineAlignment = options.VerticalAlignment;
            format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            format.Trimming = StringTrimming.None;

            // Fix tearing.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

            float fontEMSize = CalculateEMSize(graphics, font);

            DrawShadow(graphics, text, font, bounds, options, format, fontEMSize);

            GraphicsPath path = new GraphicsPath();
            path.AddString(text, font.FontFamily, (int) font.Style, fontEMSize, bounds, format);

            if (options.Outline) {
                // The pen is centred on the path and the fill painted afterwards covers its inner
                // half, so doubling the width leaves about OutlineWidth visible outside the
                // glyphs.
                Pen strokePen = new Pen(options.OutlineColour, options.OutlineWidth * 2);
                strokePen.LineJoin = LineJoin.Round;
                graphics.DrawPath(strokePen, path);
                strokePen.Dispose();
            }

            // Only a brush created here is disposed; a brush passed in by the caller stays usable.
            bool ownsForeground = foreground == null;
            if (foreground == null) {
                foreground = new SolidBrush(options.FontColour);
            }

            graphics.FillPath(foreground, path);
            path.Dispose();
            if (ownsForeground) {
                foreground.Dispose();
            }
        }

        private static void DrawShadow(Graphics graphics, string text, Font font, RectangleF bounds, Configuration.TextOptions options, StringFormat format, float emSize) {
            if (options.Shadow) {
                // The shadow moves right and down by twice ShadowWidth, with a minimum of 1, so a
                // width of 0 gives 1 and a width of 3 gives 6.
                float shadowWidth = Math.Max(1, options.ShadowWidth * 2);
                RectangleF shadowBounds = new RectangleF(
                    bounds.Left + shadowWidth,
                    bounds.Top + shadowWidth,
                    bounds.Width,
                    bounds.Height
                );

                GraphicsPath shadow = new GraphicsPath();
                shadow.AddString(text, font.FontFamily, (int) font.Style, emSize, shadowBounds, format);

                // Any alpha in ShadowColour is replaced with 255, so the shadow is opaque.
                Color shadowColour = Color.FromArgb(255, options.ShadowColour);
                // The shadow is stroked with the outline's width, so its silhouette matches the
                // outlined text drawn over it.
                Pen shadowStrokePen = new Pen(shadowColour, options.OutlineWidth * 2);
                shadowStrokePen.LineJoin = LineJoin.Round;
                graphics.DrawPath(shadowStrokePen, shadow);
                shadowStrokePen.Dispose();
                using (SolidBrush shadowBrush = new SolidBrush(shadowColour))
                    graphics.FillPath(shadowBrush, shadow);
                shadow.Dispose();
            }
        }

        public static void DrawImageInCorrectAspectRatio(this Graphics graphics, Image image) {
            DrawImageInCorrectAspectRatio(graphics, image, false);
        }

        public static void DrawImageInCorrectAspectRatio(this Graphics graphics, Image image, bool fill) {
            double aspectRatio = (double) image.Width / image.Height;

            // Width follows from the clip height; for a 200x100 image (aspect 2) in a 300x100
            // clip, this gives 200x100. Without fill, a wider result overhangs both sides evenly.
            int width = (int) (graphics.VisibleClipBounds.Height * aspectRatio);
            int height = (int) graphics.VisibleClipBounds.Height;

            if (fill) {
                if (width < graphics.VisibleClipBounds.Width || height < graphics.VisibleClipBounds.Height) {
                    // In the same example with fill, width 200 is less than 300, so the size
                    // becomes 300x150.
                    if (width < graphics.VisibleClipBounds.Width) {
                        width = (int) graphics.VisibleClipBounds.Width;
                        height = (int) (width / aspectRatio);
                    }
                    else if (height < graphics.VisibleClipBounds.Height) {
                        height = (int) graphics.VisibleClipBounds.Height;
                        width = (int) (height * aspectRatio);
                    }
                }
            }

            // The image is centred using integer halves of its size; for 300x150 in 300x100 this
            // gives x 0 and y -25, trimming the top and bottom equally.
            int x = (int) (graphics.VisibleClipBounds.Width / 2f - width / 2);
            int y = (int) (graphics.VisibleClipBounds.Height / 2f - height / 2);

            Rectangle destination = new Rectangle(x, y, width, height);
            graphics.DrawImage(image, destination);
        }

        public static SizeF MeasureString(this Graphics graphics, string text, Font font, RectangleF bounds, Configuration.TextOptions options, StringFormat format) {
            // The call goes straight to the built-in overload with no width limit, so only the
            // format affects the measured size.
            return graphics.MeasureString(text, font, int.MaxValue, format);
        }

        private static float CalculateEMSize(Graphics graphics, Font font) {
            // Scales the point size by the ratio of vertical to horizontal DPI; at 96 by 96, a
            // 12-point font gives 12.
            return graphics.DpiY * (font.SizeInPoints / graphics.DpiX);
        }
    }
}
