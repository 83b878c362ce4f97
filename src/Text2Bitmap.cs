/*
 * Draws a string inside a rectangle on a Graphics surface and picks the font size automatically.
 * RenderText first grows the font until a sample line reaches a percentage of the area's height.
 * It then shrinks the font until the word-wrapped text fits within 90% of the area. Finally it
 * places the measured block by the horizontal and vertical alignment options and draws it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using NorbeRa.Configuration;
using NorbeRa.Helpers;

namespace NorbeRa
{
    public class Text2Bitmap
    {
        private TextOptions m_textOptions;
        private RectangleF m_bounds;
        /// <summary>
        /// Supplied by the caller and never disposed here; DrawText changes its smoothing,
        /// interpolation and text rendering settings, and these stay set after RenderText returns.
        /// </summary>
        private Graphics m_graphics;

        public Text2Bitmap(Graphics graphics, TextOptions options) : this(graphics, options, graphics.VisibleClipBounds) { }

        public Text2Bitmap(Graphics graphics, TextOptions options, RectangleF bounds)
        {
            m_graphics = graphics;
            // Left and top are raised to at least the clip's, and width and height are capped at
            // the clip's; for example bounds (10,10,500,500) on a (0,0,400,300) clip become
            // (10,10,400,300).
            m_bounds = new RectangleF(
                System.Math.Max(bounds.Left, graphics.VisibleClipBounds.Left),
                System.Math.Max(bounds.Top, graphics.VisibleClipBounds.Top),
                System.Math.Min(bounds.Width, graphics.VisibleClipBounds.Width),
                System.Math.Min(bounds.Height, graphics.VisibleClipBounds.Height));
            m_textOptions = options;
        }

        public void RenderText(string text)
        {
            float initialFontSize = DetermineOptimalFontSize();
            SizeF totalSize;
            Font drawFont;
            FitTextToAvailableSpace(text, ref initialFontSize, out totalSize, out drawFont);
            PointF topLeft = CalculateTextTopLeft(ref totalSize);
            DrawText(text, drawFont, ref totalSize, ref topLeft);
            // FitTextToAvailableSpace hands ownership of its font to the caller, so the font is
            // released here once drawing is done.
            drawFont.Dispose();
        }

        #region utility functions

        /// <summary>
        /// This function is designed to first try to determine an optimal text size. It
        /// does this by increasing the font size until such time as the specified
        /// percentage of font height is satisfied.
        /// </summary>
        /// <returns>The optimal point size of the font.</returns>
        private float DetermineOptimalFontSize()
        {
            // start at 2 point font and increase to optimial size based on percentage of scroll bounds

            float fontSize = 1.8f; // start at minimal size in case we don't need very much
            // FontHeight is read as a percentage of the area height: a 200-unit area with
            // FontHeight 10 targets a 20-unit line. If the target is zero or less, the loop never
            // runs and 1.8 is returned.
            float desiredFontHeight = m_bounds.Height / 100 * m_textOptions.FontHeight;
            float fontHeight = 0;
            while (fontHeight < desiredFontHeight)
            {
                fontSize += 0.2f;
                Font testFont = new Font(m_textOptions.FontName, fontSize, m_textOptions.FontStyle);
                // Aj has both an ascender and a descender, so its height approximates a full line;
                // the first size measured is 2.0 because the step comes before the measurement.
                fontHeight = m_graphics.MeasureString("Aj", testFont).Height;
                testFont.Dispose();
            }

            return fontSize;
        }

        private void FitTextToAvailableSpace(string text, ref float fontSize, out SizeF fullSize, out Font drawFont)
        {
            // Text wraps at 90% of the width and must fit in 90% of the height; the size drops in
            // 0.2-point steps until the text fits or the size is no longer above 2.
            int boundsWidth = (int)(m_bounds.Width * 0.9f);
            float boundsHeight = m_bounds.Height * 0.9f;
            drawFont = null;
            do
            {
                // Each rejected size's font is disposed before the next is created, so only the
                // final one is left for the caller.
                if (drawFont != null)
                    drawFont.Dispose();
                drawFont = new Font(m_textOptions.FontName, fontSize, m_textOptions.FontStyle);
                fullSize = m_graphics.MeasureString(text, drawFont, boundsWidth);
                if (fullSize.Height > boundsHeight)
                {
                    fontSize -= 0.2f;
                }
            }
            while (fullSize.Height > boundsHeight && fontSize > 2);

        }

        private PointF CalculateTextTopLeft(ref SizeF textSize)
        {
            float x = 0;
            // horizontal alignment
            switch (m_textOptions.HorizontalAlignment)
            {
                case StringAlignment.Center:
                    x = (m_bounds.Width - textSize.Width) / 2;
                    break;
                case StringAlignment.Far:
                    x = m_bounds.Width - textSize.Width;
                    break;
            }
            // Near alignment keeps offset 0. Offsets use the full area, not the 90% margin:
            // centering a 200-wide block in a 300-wide area gives x = 50. Text still taller than
            // the area after shrinking gives a negative y for Center and Far.
            float y = 0;
            switch (m_textOptions.VerticalAlignment)
            {
                case StringAlignment.Center:
                    y = (m_bounds.Height - textSize.Height) / 2;
                    break;
                case StringAlignment.Far:
                    y = m_bounds.Height - textSize.Height;
                    break;
            }

            // The offsets are relative to the area, so the area's origin is added to get surface
            // coordinates.
            return new PointF(x + m_bounds.Left, y + m_bounds.Top);
        }

        private void DrawText(string text, Font drawFont, ref SizeF textboxSize, ref PointF topLeft)
        {
            m_graphics.SmoothingMode = SmoothingMode.HighQuality;
            m_graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            m_graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            GraphicsHelpers.DrawString(m_graphics, text, drawFont, new RectangleF(topLeft, textboxSize), m_textOptions);
        }

        #endregion utility functions
    }
}
