using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using NorbeRa.Rendering;

namespace NorbeRa
{
    public sealed class TextToBitmap2 : ITextToBitmap
    {
        #region Fields

        private const float MaxAllowableFontSize = 200f;
        private const float MinAllowableFontSize = 1.8f;
        private const int MaxSizeSearchLoops = 50;
        private TextOptions m_textOptions;
        private RectangleF m_bounds;
        private Graphics m_graphics;
        private TextMeasurer m_textMeasurer;
        private TextWrapper m_textWrapper;
        private bool m_secondary;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextToBitmap2"/> class.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="options">The options.</param>
        public TextToBitmap2(Graphics graphics, TextOptions options)
            : this(graphics, options, graphics.VisibleClipBounds)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextToBitmap2"/> class.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="options">The options.</param>
        /// <param name="bounds">The bounds.</param>
        public TextToBitmap2(Graphics graphics, TextOptions options, RectangleF bounds, bool secondary = false)
        {
            m_graphics = graphics;
            // These modes are set on the caller's Graphics and stay in effect after rendering.
            m_graphics.SmoothingMode = SmoothingMode.HighQuality;
            m_graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            m_graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            // Constrain the bounds to within the visible clip bounds
            // of the graphics.
            m_bounds = new RectangleF(
                Math.Max(bounds.Left, graphics.VisibleClipBounds.Left),
                Math.Max(bounds.Top, graphics.VisibleClipBounds.Top),
                Math.Min(bounds.Width, graphics.VisibleClipBounds.Width),
                Math.Min(bounds.Height, graphics.VisibleClipBounds.Height));

            #region [ Set members ]

            m_textOptions = options;

            m_textMeasurer = new TextMeasurer();
            m_textWrapper = new TextWrapper(m_textMeasurer);

            m_secondary = secondary;

            #endregion
        }

        #endregion

        /// <summary>
        /// Called to render the specified text, using the graphics provided in the constructor.
        /// </summary>
        /// <param name="text">The text.</param>
        public void RenderText(string text)
        {
            // We're going to use Wpf system.windows.media.typeface as its much easier to measure
            // strings in WPF
            DrawText(new System.Windows.Rect(m_bounds.X, m_bounds.Y, m_bounds.Width, m_bounds.Height), text);
        }

        private void DrawText(System.Windows.Rect bounds, string text)
        {
            //Create a corresponding WPF object to measure string length in WPF.
            System.Windows.Media.Typeface typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily(m_textOptions.FontName),
                m_textOptions.FontStyle.HasFlag(System.Drawing.FontStyle.Italic) ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                    GetFontWeight(m_textOptions),
                    System.Windows.FontStretches.Normal);

            var (font, fontSize, wrappedText) = GetFontSize(text, bounds, typeface);
            SizeF size = new SizeF(fontSize.Width, fontSize.Height);
            PointF topLeft = CalculateTextTopLeft(ref size);

            GraphicsHelpers.DrawString(m_graphics, wrappedText, font, new RectangleF(topLeft, size), m_textOptions);
            // GetFontSize hands over ownership of the font, so it is disposed here after drawing.
            font.Dispose();
        }

        /// <summary>
        /// Determines the size of the font in which to render the specified text,
        /// based on the space  available and the render options.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        private (Font fontResult, Size fontSizeResult, string wrappedTextResult) GetFontSize(string text, System.Windows.Rect bounds, System.Windows.Media.Typeface typeface)
        {
            Font font = null;
            Size size = Size.Empty;
            Size newSize;
            string wrappedText;

            float fontHeight = DetermineOptimalFontSize(bounds, typeface);

            bool sizeFound = false;
            wrappedText = string.Empty;

            // This is a stepped search: the step drops while text overflows, and when it fits the
            // search returns to the last overflowing height with the step halved. For example, 60
            // overflows, 50 fits, then 60 with step 5, 55 fits, 60 with step 2.5, and so on.
            float LastFontHeight = fontHeight;

            float LastScale = 10f;

            while (!sizeFound)
            {
                if (font != null)
                    font.Dispose();
                // The height is floored with a minimum of 2. Sub-point steps can therefore measure
                // the same, which the convergence test then catches.
                font = new Font(m_textOptions.FontName, (float)Math.Max(2, Math.Floor(fontHeight)), m_textOptions.FontStyle);
                if (m_textOptions.WrapText)
                {
                    var (wrappedTextResult, width, height) = m_textWrapper.WrapText(text, font, typeface, bounds);
                    wrappedText = wrappedTextResult;
                    newSize = new Size((int)width, (int)height);
                }
                else
                {
                    wrappedText = text;
                    newSize = m_textMeasurer.MeasureText(font, wrappedText, typeface);
                }
                var diffwidth = Math.Abs(size.Width - newSize.Width);
                var diffheight = Math.Abs(size.Height - newSize.Height);
                size = newSize;


                // Convergence was found if the bounding size of the text
                // settles to within 1 pixels of width and height.
                if (diffwidth <= 1 && diffheight <= 1)
                {
                    sizeFound = true;
                }

                // See if the size is too big based on either
                // height or width.
                else if (size.Height > bounds.Height || size.Width > bounds.Width)
                {
                    // This font size is too large.
                    LastFontHeight = fontHeight;
                    fontHeight -= LastScale;

                    // The loop ends here, and the last font built, the one that overflowed, is
                    // returned.
                    if (fontHeight < 2f)
                    {
                        fontHeight = 2f;
                        sizeFound = true;
                    }
                }

                //fontHeight might be too small:
                else if (size.Height <= bounds.Height && size.Width <= bounds.Width)
                {
                    // The search stops once a fitting size is found with a step of 1 or less.
                    if (LastScale <= 1f)
                    {
                        sizeFound = true;
                    }
                    else
                    {
                        fontHeight = LastFontHeight;
                        LastScale = LastScale / 2f;
                    }
                }
            }
            
            return (font, size, wrappedText);
        }

        private float DetermineOptimalFontSize(System.Windows.Rect bounds, System.Windows.Media.Typeface typeface)
        {
            // See what's the largest font that we can get using specified typeface which satisfies the vertical constraint of the bounds
            float maxPermissableFontHeight = (float)Math.Floor(((bounds.Height / 100d) * Math.Min(m_textOptions.FontHeight, 100f)));

            float minAllowableFontSize = MinAllowableFontSize;
            float maxAllowedFontSize = MaxAllowableFontSize;
            float fontSizeGuess;
            bool finishedIterations = false;
            // Under 4 pixels there is too little room for a search, so the minimum size is used.
            if (maxPermissableFontHeight < 4f)
                return minAllowableFontSize;

            int loops = 0;

            // Binary search on font size, matching the height of a test string
            // against the permitted height.
            do
            {
                fontSizeGuess = (maxAllowedFontSize + minAllowableFontSize) / 2f;
                Font testFont = new Font(m_textOptions.FontName, fontSizeGuess, m_textOptions.FontStyle);
                int measuredStringHeight = m_textMeasurer.MeasureText(testFont, TextRenderingConstants.TestString, typeface).Height;
                testFont.Dispose();

                // Stop if this interval is no longer valid
                if (!(minAllowableFontSize >= MinAllowableFontSize) || !(maxAllowedFontSize <= MaxAllowableFontSize))
                    break;

                // A guess within 1 pixel of the target moves neither bound. The loop then ends
                // only at MaxSizeSearchLoops or through the interval check.
                if (measuredStringHeight < maxPermissableFontHeight - 1)
                    minAllowableFontSize = fontSizeGuess;
                else if (measuredStringHeight > maxPermissableFontHeight + 1)
                    maxAllowedFontSize = fontSizeGuess;

                loops++;
                finishedIterations = loops >= MaxSizeSearchLoops;
            }
            while (!finishedIterations);

            // The result is at least 2, matching the minimum font size GetFontSize creates.
            return Math.Max(fontSizeGuess, 2f);
        }

        private static System.Windows.FontWeight GetFontWeight(TextOptions textOptions)
        {
            if (textOptions.FontStyle.HasFlag(FontStyle.Bold))
            {
                return System.Windows.FontWeights.Bold;
            }

            return System.Windows.FontWeights.Normal;
        }

        /// <summary>
        /// Calculates the top-left of the text, using the bounds, text width
        /// and text height along with the horizontal and vertical alignment.
        /// </summary>
        /// <param name="textSize">Size of the text.</param>
        /// <returns>A point (in m_graphics coordinate space with origin 0,0 at top-left).</returns>
        private PointF CalculateTextTopLeft(ref SizeF textSize)
        {
            float xPosition = 0f;

            switch (m_textOptions.HorizontalAlignment)
            {
                case StringAlignment.Center:
                    // Offsets are relative to m_bounds, and Near stays at zero. For example, a
                    // width of 1824 and text 1000 wide give 412 when centred. The offset goes
                    // negative when the text is wider than the bounds.
                    xPosition = ((m_bounds.Width - textSize.Width) / 2f);
                    break;

                case StringAlignment.Far:
                    xPosition = (m_bounds.Width - textSize.Width);
                    break;
            }

            float yPosition = 0f;

            switch (m_textOptions.VerticalAlignment)
            {
                case StringAlignment.Center:
                    yPosition = ((m_bounds.Height - textSize.Height) / 2f);
                    break;

                case StringAlignment.Far:
                    yPosition = (m_bounds.Height - textSize.Height);
                    break;
            }

            return new PointF(
                xPosition + m_bounds.Left, 
                yPosition + m_bounds.Top);
        }
    }
}
