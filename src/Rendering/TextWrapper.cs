using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Size = System.Drawing.Size;

namespace NorbeRa.Rendering
{
    public sealed class TextWrapper
    {
        readonly TextMeasurer _textMeasurer;

        public TextWrapper(TextMeasurer textMeasurer)
        {
            _textMeasurer = textMeasurer ?? throw new ArgumentNullException(nameof(textMeasurer));
        }

        public(string Text, double RequiredWidth, double RequiredHeight) WrapText(
            string text,
            Font font,
            Typeface typeface,
            Rect bounds)
        {
            var lines = new List<string>();

            var baseLineSize = Size.Empty;
            var averageCharWidth = 0.0;
            var maxWidth = 0.0;

            // baseLineSize is always empty here, so the metrics are measured again on every call.
            if(baseLineSize == Size.Empty)
            {
                // calc max and min char sizes
                var maxLineSize = _textMeasurer.MeasureText(
                    font,
                    TextRenderingConstants.TestString.ToUpper(),
                    typeface
                );

                var minLineSize = _textMeasurer.MeasureText(
                    font,
                    TextRenderingConstants.TestString.ToLower(),
                    typeface
                );

                // determine a baseline for the font and the bounds allowed
                baseLineSize = new Size(maxLineSize.Width, minLineSize.Height);
                // Width comes from the upper-case string and height from the lower-case one. For
                // example, a 200 px wide test string of 20 characters gives 10 px per character.
                averageCharWidth = (double)baseLineSize.Width / TextRenderingConstants.TestString.Length;
            }
            
            foreach(var line in SplitText(text))
            {
                foreach(var wrappedLine in WrapLine(font, baseLineSize, averageCharWidth, line, bounds))
                {
                    // Width is estimated from the character count rather than measured. At 10 px
                    // per character, a 12-character line counts as 120 px.
                    maxWidth = Math.Max(wrappedLine.Length * averageCharWidth, maxWidth);
                    lines.Add(wrappedLine);
                }
            }

            var lineHeight = baseLineSize.Height;
            // For example, 3 lines at 24 px each gives 72 px.
            var fittedHeight = (lines.Count * lineHeight);
            
            // Lines are joined with "\r\n", which SplitText splits back on '\r'.
            return(string.Join("\r\n", lines), maxWidth, fittedHeight);
        }

        /// <summary>
        /// The last space-separated word moves to scratchLine until the estimated width fits. A
        /// line without spaces is kept whole even when too wide, and an empty line still yields one
        /// entry.
        /// </summary>
        string[] WrapLine(
            Font font, 
            Size baseLineSize, 
            double averageCharWidth,
            string line, 
            Rect bounds)
        {
            var stopProcessing = false;
            var lines = new List<string>();

            var workingLine = line;
            var scratchLine = string.Empty;

            do
            {
                // test size of workingLine
                var requiredSize = new Size((int)(averageCharWidth * workingLine.Length), baseLineSize.Height);
                
                // if it doesn't fit, remove characters to the right to the next block of text
                // spaces and try again
                if(requiredSize.Width > bounds.Width)
                {
                    var indx = workingLine.LastIndexOf(' ');
                    if (indx >= 0)
                    {
                        // The word is prepended so that scratchLine keeps the original word order.
                        scratchLine = (workingLine.Substring(indx).Trim() + " " + scratchLine);
                        workingLine = (workingLine.Substring(0, indx).Trim());

                        // then we loop to the test with the changes made.
                        continue;
                    }
                }

                // the workingLine fits in the bounds so we can add it to the list
                lines.Add(workingLine);
                
                // the next line should be what is contained in the scratchLine, if nothing
                // is contained in the scratch line, then we didn't need to wrap either, whilst below
                // could factor everything into an else block, let's keep it this way so it's clear
                // what is happening
                stopProcessing = scratchLine.Length == 0;
                if (!stopProcessing)
                {
                    // The remainder becomes the next working line and is wrapped the same way.
                    workingLine = scratchLine.Trim();
                    scratchLine = string.Empty;
                }

            } while (!stopProcessing);

            return lines.ToArray();
        }

        /// <summary>
        /// Only '\r' ends a line and every '\n' is dropped, so a lone "\n" does not split. "\r\r"
        /// yields an empty line, and empty text yields nothing.
        /// </summary>
        static System.Collections.Generic.IEnumerable<string> SplitText(string text)
        {
            var foundLine = new System.Text.StringBuilder();
            
            foreach(var ch in text)
            {
                if(ch != '\r' && ch != '\n')
                {
                    foundLine.Append(ch);
                }

                if(ch == '\r')
                {
                    yield return foundLine.ToString();
                    foundLine.Clear();
                }

                // discard \n chars.
            }

            // An empty tail after a final '\r' adds no extra line.
            if(foundLine.Length > 0)
            {
                // because we have a case where selected-song-preview trails a \r\n
                // sequence in the middle of lines, we need to supply the trimmed version.
                yield return foundLine.ToString().Trim();   
            }
        }
    }
}
