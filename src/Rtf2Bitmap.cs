/*
 * Draws RTF text into a rectangle on a Graphics surface, shrinking the font until the wrapped text
 * fits the rectangle's height. RenderText parses the RTF, splits its first page into parts at
 * empty paragraphs, and renders one part. RenderRtfDocument picks a starting size from
 * TextOptions.FontHeight and then rebuilds a line map, a list of lines that each hold measured
 * slices of RTF character blocks. It steps the size down one point at a time until the text fits,
 * and then RenderLineMap aligns and draws each slice with its own font and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Mkjs.RTF;
using NorbeRa.Configuration;
using NorbeRa.Helpers;

namespace NorbeRa
{
    public sealed class Rtf2Bitmap
    {
        #region Constructor
        public Rtf2Bitmap(Graphics graphics, TextOptions options, RectangleF bounds)
        {
            m_graphics = graphics;
            m_bounds = bounds;
            m_textOptions = options;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// part is a zero-based index into the parts split at empty paragraphs, and an index past
        /// the last part throws. This method also sets m_rtfDocument, whose colour table
        /// RenderLineMap uses.
        /// </summary>
        public void RenderText(string rtf, int part)
        {
            RtfReader reader = new RtfReader(rtf);
            m_rtfDocument = reader.ReadGraph();
            RtfPage firstPage = m_rtfDocument.Sections[0].Pages[0];
            List<RtfDocument> parts = ExtractDocumentParts(firstPage);
            RenderRtfDocument(parts[part]);
        }
        /// <summary>
        /// Colours come from the document last parsed by RenderText, not from this argument, so a
        /// document with font colours needs RenderText to have run first.
        /// </summary>
        public void RenderRtfDocument(RtfDocument document)
        {
            m_optimalFontSize = DetermineOptimalFontSize();

            m_graphics.SmoothingMode = SmoothingMode.HighQuality;
            m_graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            m_graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            bool allFits = true;

            do
            {
                // Disposes the fonts from the previous pass, including the base font, before
                // building replacements.
                DisposeFonts();
                m_baseFont = new Font(m_textOptions.FontName, m_optimalFontSize, m_textOptions.FontStyle);

                BuildLineMap(document);

                float totalHeight = 0;
                m_lines.ForEach(line => totalHeight += line.Size.Height);

                // Check if it all fits
                allFits = totalHeight <= m_bounds.Height;
                if (!allFits)
                {
                    // The size steps down a whole point per pass. Once it drops to 0.5 or below,
                    // the loop stops and the lines built on the last pass are drawn even if they
                    // overflow. For example, starting from 2.0, the passes build at 2.0 and 1.0,
                    // and the lines from 1.0 are used.
                    m_optimalFontSize -= 1.0f;
                }
            } while (!allFits && m_optimalFontSize > 0.5f);

            RenderLineMap();
            DisposeFonts();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lays out every paragraph of the first page into m_lines and keeps a running Y. For each
        /// paragraph it calls CalculateRowSizeAndElements, which resumes from the block and
        /// character saved in the two ref counters, until the call reports the paragraph done. Each
        /// false result closes a full line. Every paragraph ends in its own line, so an empty
        /// paragraph still adds one line of zero height.
        /// </summary>
        private void BuildLineMap(RtfDocument document)
        {
            RtfPage firstPage = document.Sections[0].Pages[0];
            m_lines = new List<Rtf2BitmapLine>();
            PointF location = new PointF(0, 0);
            foreach (RtfParagraph paragraph in firstPage.Paragraphs)
            {
                Rtf2BitmapLine currentLine = new Rtf2BitmapLine();
                int firstCharBlockUsed = 0;
                // int.MaxValue means the block at firstCharBlockUsed is read from its first
                // character.
                int lastCharUsed = int.MaxValue;
                bool allDone = false;
                while (!allDone)
                {
                    // location is a struct passed by value, so the X advance made inside the call
                    // does not come back here; only this method moves Y.
                    allDone = CalculateRowSizeAndElements(paragraph, currentLine, location, m_bounds, ref firstCharBlockUsed, ref lastCharUsed);
                    if (!allDone)
                    {
                        location.X = 0.0f;
                        location.Y += currentLine.Size.Height;
                        m_lines.Add(currentLine);
                        currentLine = new Rtf2BitmapLine();
                    }
                }

                m_lines.Add(currentLine);
                location.X = 0.0f;
                location.Y += currentLine.Size.Height;
            }

        }
        /// <summary>
        /// Fills currentLine from the paragraph, starting at block firstUnusedCharBlock and at
        /// character lastUsedChar + 1 within that block. It returns false when the line is full and
        /// text remains, leaving the ref counters at the resume point. It returns true when the
        /// paragraph is finished, or when WrapText is off and the text no longer fits; in that case
        /// the rest of the paragraph is dropped.
        /// </summary>
        private bool CalculateRowSizeAndElements(RtfParagraph rtfParagraph, Rtf2BitmapLine currentLine, PointF location, RectangleF bounds, ref int firstUnusedCharBlock, ref int lastUsedChar)
        {
            int charBlock = firstUnusedCharBlock;
            for (; charBlock < rtfParagraph.CharacterBlocks.Count; ++charBlock)
            {
                RtfCharacter rtfCharBlock = rtfParagraph.CharacterBlocks[charBlock];
                Font font = DetermineCharBlockFont(rtfCharBlock);
                float descenderHeight = GetDescenderHeightForFont(font);
                float ascenderHeight = GetAscenderHeightForFont(font);
                m_maxDescenderHeight = Math.Max(m_maxDescenderHeight, descenderHeight);
                m_maxAscenderHeight = Math.Max(m_maxAscenderHeight, ascenderHeight);
                bool allFits = false;
                string plainText = rtfCharBlock.PlainText;
                int lastCharInBlock = plainText.Length;
                int firstUsedCharInBlock = 0;
                if (lastUsedChar < int.MaxValue)
                {
                    firstUsedCharInBlock = lastUsedChar + 1;
                }
                SizeF sizeToUse = SizeF.Empty;
                while (!allFits && charBlock < rtfParagraph.CharacterBlocks.Count)
                {
                    StringFormat options = InitialiseStringFormat();
                    string charsToMeasure = plainText.Substring(firstUsedCharInBlock, lastCharInBlock - firstUsedCharInBlock);
                    sizeToUse = GraphicsHelpers.MeasureString(m_graphics, charsToMeasure, font, bounds, m_textOptions, options);
                    // A slice fits if its right edge stays strictly inside the width. A single
                    // character at the start of a line is placed even when it is too wide, so that
                    // layout still advances.
                    if (location.X + sizeToUse.Width < bounds.Width || (location.X == 0 && lastCharInBlock == firstUsedCharInBlock + 1))
                    {
                        // It fits
                        location.X += sizeToUse.Width;
                        currentLine.AddCharacterBlock(rtfCharBlock, firstUsedCharInBlock, lastCharInBlock, sizeToUse.Width, font);
                        currentLine.UpdateLineSize(location.X, sizeToUse.Height);
                        allFits = true;
                    }
                    else if (lastCharInBlock > firstUsedCharInBlock)
                    {
                        // It doesn't fit, but we're wrapping, so move back to the last whitespace char and try again
                        int triedLastChar = lastCharInBlock;
                        // Backs off the partial word at the end, then the whitespace before it.
                        // Example: with "hello world" from 0 too wide, the end moves from 11 to 6
                        // past "world", then to 5 past the space, and the next pass measures
                        // "hello".
                        while (lastCharInBlock > firstUsedCharInBlock && !char.IsWhiteSpace(plainText[lastCharInBlock - 1]))
                        {
                            --lastCharInBlock;
                        }
                        while (lastCharInBlock > firstUsedCharInBlock && char.IsWhiteSpace(plainText[lastCharInBlock - 1]))
                        {
                            --lastCharInBlock;
                        }
                        // A word wider than a whole line is broken where it stops fitting
                        if (location.X == 0 && lastCharInBlock == firstUsedCharInBlock)
                        {
                            // If backing off empties the slice at the start of a line, one word is
                            // wider than the line. The code instead trims one character from the
                            // end of the last attempt, so each pass shortens the word by one until
                            // it fits or only one character is left.
                            lastCharInBlock = triedLastChar - 1;
                        }
                        allFits = false;
                    }
                    else
                    {
                        // We can't fit the character block into this spot - we'll either wrap to the next line, or indicate that the text
                        //  won't fit
                        if (m_textOptions.WrapText)
                        {
                            firstUnusedCharBlock = charBlock;
                            lastUsedChar = int.MaxValue;
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                // Only part of the block was placed. The next line resumes at lastCharInBlock, so
                // the whitespace skipped at the break leads that line; in the example above, it
                // starts at the space before "world".
                if (lastCharInBlock < plainText.Length)
                {
                    // Wrapping within a character block
                    if (m_textOptions.WrapText)
                    {
                        firstUnusedCharBlock = charBlock;
                        lastUsedChar = lastCharInBlock - 1;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Move on to the next character block
                    firstUsedCharInBlock = 0;
                    lastUsedChar = int.MaxValue;
                }
            }
            return true;
        }
        /// <summary>
        /// Draws m_lines from top to bottom. Positions are computed from (0, 0), and m_bounds
        /// supplies only the width and height used for alignment. Example: a bounds height of 600
        /// and a total of 400 give a Y offset of 100 when centred or 200 when far; Near leaves it
        /// at 0. Text taller than the bounds gets a negative offset.
        /// </summary>
        private void RenderLineMap()
        {
            // Determine actual total height
            float totalHeight = 0;
            m_lines.ForEach(l => totalHeight += l.Size.Height);

            // Align vertical
            float yOffset = 0;
            switch (m_textOptions.VerticalAlignment)
            {
                case StringAlignment.Center:
                    yOffset = (m_bounds.Height / 2.0f) - (totalHeight / 2.0f);
                    break;
                case StringAlignment.Far:
                    yOffset = m_bounds.Height - totalHeight;
                    break;
            }

            // Render each line, one at a time
            PointF location = new PointF(0, yOffset);
            foreach (Rtf2BitmapLine line in m_lines)
            {
                // Determine horizontal alignment
                switch (m_textOptions.HorizontalAlignment)
                {
                    case StringAlignment.Center:
                        // Each line is aligned on its own width. Near keeps X at 0, which the
                        // reset after each line restores.
                        location.X = (m_bounds.Width / 2.0f) - (line.Size.Width / 2.0f);
                        break;
                    case StringAlignment.Far:
                        location.X = m_bounds.Width - line.Size.Width;
                        break;
                }

                foreach (Rtf2BitmapCharBlockLineEntry charBlock in line.CharacterBlocks)
                {
                    Brush brush = DetermineBrush(m_rtfDocument, charBlock.CharacterBlock);
                    string charsToUse = charBlock.CharacterBlock.PlainText.Substring(charBlock.FirstCharToUse,
                                                                                     charBlock.LastCharToUse - charBlock.FirstCharToUse);
                    RectangleF renderRect = new RectangleF(location, new SizeF(charBlock.Width, line.Size.Height));
                    GraphicsHelpers.DrawString(m_graphics, charsToUse, charBlock.Font, renderRect, m_textOptions, brush, InitialiseStringFormat());
                    brush.Dispose();
                    location.X += charBlock.Width;
                }
                location.X = 0;
                location.Y += line.Size.Height;
            }
        }
        /// <summary>
        /// Builds a font in the base family and size, with styles adjusted by the block's RTF
        /// properties. Each font is kept in m_blockFonts so that DisposeFonts can free it. The
        /// returned font is also stored in line entries, so it must stay alive until RenderLineMap
        /// has drawn.
        /// </summary>
        private Font DetermineCharBlockFont(RtfCharacter rtfCharBlock)
        {
            FontStyle newStyle = m_baseFont.Style;

            // Determine font
            newStyle = CheckForBold(rtfCharBlock, newStyle);
            newStyle = CheckForItalic(rtfCharBlock, newStyle);
            newStyle = CheckForUnderline(rtfCharBlock, newStyle);
            newStyle = CheckForStrikeThrough(rtfCharBlock, newStyle);

            float size = m_baseFont.Size;
            Font charBlockFont = new Font(m_baseFont.FontFamily, size, newStyle, GraphicsUnit.Point);
            m_blockFonts.Add(charBlockFont);
            return charBlockFont;
        }
        /// <summary>
        /// A colour index of 0 keeps the TextOptions colour; any other index is looked up in the
        /// colour table of m_rtfDocument.
        /// </summary>
        private Brush DetermineBrush(RtfDocument rtfDocument, RtfCharacter rtfCharBlock)
        {
            Color ourColour = m_textOptions.FontColour;
            // Determine colour
            if (rtfCharBlock.HasProperty(RtfProperties.FontColour))
            {
                int colourIndex = rtfCharBlock.GetProperty<int>(RtfProperties.FontColour);
                if (colourIndex != 0)
                {
                    RtfColourTable colourTable = rtfDocument.FindDestination("colortbl") as RtfColourTable;
                    RtfColourDefinition rtfColour = colourTable.GetColour(colourIndex);
                    ourColour = Color.FromArgb(rtfColour.Red, rtfColour.Green, rtfColour.Blue);
                }
            }

            return new SolidBrush(ourColour);
        }
        /// <summary>
        /// Changes bold only when the block states a value that differs from the base font. The XOR
        /// can only clear the bit, because the else branch runs only when the base font, and so the
        /// incoming style, has it set.
        /// </summary>
        private FontStyle CheckForBold(RtfCharacter rtfCharBlock, FontStyle style)
        {
            if (rtfCharBlock.HasProperty(RtfProperties.Bold))
            {
                if (rtfCharBlock.Bold && !m_baseFont.Bold)
                {
                    style |= FontStyle.Bold;
                }
                else if (!rtfCharBlock.Bold && m_baseFont.Bold)
                {
                    style ^= FontStyle.Bold;
                }
            }
            return style;
        }
        private FontStyle CheckForItalic(RtfCharacter rtfCharBlock, FontStyle style)
        {
            if (rtfCharBlock.HasProperty(RtfProperties.Italic))
            {
                if (rtfCharBlock.Italic && !m_baseFont.Italic)
                {
                    style |= FontStyle.Italic;
                }
                else if (!rtfCharBlock.Italic && m_baseFont.Italic)
                {
                    style ^= FontStyle.Italic;
                }
            }
            return style;
        }
        private FontStyle CheckForUnderline(RtfCharacter rtfCharBlock, FontStyle style)
        {
            if (rtfCharBlock.HasProperty(RtfProperties.Underline))
            {
                if (rtfCharBlock.Underline && !m_baseFont.Underline)
                {
                    style |= FontStyle.Underline;
                }
                else if (!rtfCharBlock.Underline && m_baseFont.Underline)
                {
                    style ^= FontStyle.Underline;
                }
            }
            return style;
        }
        private FontStyle CheckForStrikeThrough(RtfCharacter rtfCharBlock, FontStyle style)
        {
            // Unlike the other checks, this one tests the current style rather than the base font,
            // and an explicit false clears strikeout whatever its source.
            if (rtfCharBlock.HasProperty(RtfProperties.StrikeThrough))
            {
                var strikeThrough = rtfCharBlock.GetProperty<bool>(RtfProperties.StrikeThrough);
                if (strikeThrough)
                {
                    style |= FontStyle.Strikeout;
                }
                else if ((style & FontStyle.Strikeout) == FontStyle.Strikeout)
                {
                    style ^= FontStyle.Strikeout;
                }
            }
            return style;
        }


        /// <summary>
        /// Converts the family's descent from design units to the font's size unit. Example: an em
        /// height of 2048, a cell descent of 434 and a size of 20 give 434 × 20 / 2048 ≈ 4.24.
        /// </summary>
        private static float GetDescenderHeightForFont(Font font)
        {
            float pointSize = font.Size;
            int emHeight = font.FontFamily.GetEmHeight(font.Style);
            float designDescent = font.FontFamily.GetCellDescent(font.Style);
            float descenderOffset = designDescent * (pointSize / emHeight);
            return descenderOffset;
        }
        private static float GetAscenderHeightForFont(Font font)
        {
            float pointSize = font.Size;
            int emHeight = font.FontFamily.GetEmHeight(font.Style);
            float designAscent = font.FontFamily.GetCellAscent(font.Style);
            float ascenderOffset = designAscent * (pointSize / emHeight);
            return ascenderOffset;
        }

        /// <summary>
        /// Grows the size from 2.0 in steps of 0.2 until the height of "Aj" reaches FontHeight
        /// percent of the bounds height. Example: a height of 600 and a FontHeight of 10 give a
        /// target of 60, and the loop stops at the first size that measures at least 60. A
        /// FontHeight of zero or less returns 1.8 without measuring.
        /// </summary>
        private float DetermineOptimalFontSize()
        {
            float candidateFontSize = 1.8F;
            float minHeight = (m_bounds.Height / 100) * m_textOptions.FontHeight;
            float actualHeight = 0;
            while (actualHeight < minHeight)
            {
                candidateFontSize += 0.2F;
                Font font = new Font(m_textOptions.FontName, candidateFontSize, m_textOptions.FontStyle);
                actualHeight = m_graphics.MeasureString("Aj", font).Height;
                font.Dispose();
            }
            return candidateFontSize;
        }
        /// <summary>
        /// Starts a new part at every empty paragraph and at the first non-empty one, and clones
        /// each non-empty paragraph into the current part. Example: A, empty, B, C gives [A] and
        /// [B, C], while two empty paragraphs in a row leave an empty part between them. All parts
        /// share the source document's colour and font tables.
        /// </summary>
        private List<RtfDocument> ExtractDocumentParts(RtfPage firstPage)
        {
            // Split up the content into separate slides - split on empty lines
            RtfColourTable ourColourTable = m_rtfDocument.FindDestination("colortbl") as RtfColourTable;
            RtfFontTable fontTable = m_rtfDocument.FindDestination("fonttbl") as RtfFontTable;
            List<RtfDocument> parts = new List<RtfDocument>();
            RtfDocument currentDoc = null;
            RtfPage partialPage = null;
            foreach (RtfParagraph paragraph in firstPage.Paragraphs)
            {
                if (paragraph.PlainText.Length == 0 || (paragraph.PlainText.Length != 0 && currentDoc == null))
                {
                    currentDoc = new RtfDocument(ourColourTable, fontTable);
                    partialPage = currentDoc.Sections[0].Pages[0];
                    partialPage.Paragraphs.Clear();
                    parts.Add(currentDoc);
                }
                if (paragraph.PlainText.Length != 0)
                {
                    partialPage.Paragraphs.Add(paragraph.Clone() as RtfParagraph);
                }
            }

            return parts;
        }
        /// <summary>
        /// Frees the per-block fonts and the base font. m_baseFont still points to the disposed
        /// font, which the next pass replaces before use.
        /// </summary>
        private void DisposeFonts()
        {
            m_blockFonts.ForEach(font => font.Dispose());
            m_blockFonts.Clear();
            if (m_baseFont != null)
                m_baseFont.Dispose();
        }
        private StringFormat InitialiseStringFormat()
        {
            StringFormat options = StringFormat.GenericTypographic;
            // Trailing spaces are measured so that a block ending in a space keeps that width and
            // the next block does not butt against it.
            options.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            return options;
        }
        #endregion

        #region Private Structures
        /// <summary>
        /// One slice of a character block placed on a line, with FirstCharToUse inclusive and
        /// LastCharToUse exclusive, plus its measured width and the font it was measured in.
        /// </summary>
        private struct Rtf2BitmapCharBlockLineEntry
        {
            public RtfCharacter CharacterBlock
            {
                get;
                set;
            }
            public int FirstCharToUse
            {
                get;
                set;
            }
            public int LastCharToUse
            {
                get;
                set;
            }
            public float Width
            {
                get;
                set;
            }
            public Font Font
            {
                get;
                set;
            }
        }
        #endregion Private Structures

        #region Private Classes
        /// <summary>
        /// Width comes from the running X of the last slice added, so it equals the line's total
        /// width, while height is that of the tallest slice.
        /// </summary>
        private class Rtf2BitmapLine
        {
            #region Properties
            public SizeF Size
            {
                get { return m_size;  }
            }
            #endregion

            #region Public Methods
            public void UpdateLineSize(float width, float height)
            {
                m_size.Width = Math.Max(Size.Width, width);
                m_size.Height = Math.Max(Size.Height, height);
            }
            public void AddCharacterBlock(RtfCharacter characterBlock, int firstCharToUse, int lastCharToUse, float width, Font font)
            {
                m_lineEntries.Add(new Rtf2BitmapCharBlockLineEntry() { CharacterBlock = characterBlock,
                                                                       FirstCharToUse = firstCharToUse, 
                                                                       LastCharToUse = lastCharToUse,
                                                                       Width = width,
                                                                       Font = font
                                  });
            }
            public List<Rtf2BitmapCharBlockLineEntry> CharacterBlocks
            {
                get { return m_lineEntries; }
            }
            #endregion

            #region Private Fields
            private SizeF m_size;
            private List<Rtf2BitmapCharBlockLineEntry> m_lineEntries = new List<Rtf2BitmapCharBlockLineEntry>();
            #endregion
        }
        #endregion Private Classes
        #region Member Variables
        private TextOptions m_textOptions;
        private RectangleF m_bounds;
        private Graphics m_graphics;
        private Font m_baseFont;
        private List<Font> m_blockFonts = new List<Font>();
        private float m_maxDescenderHeight;
        private float m_maxAscenderHeight;
        private float m_optimalFontSize;
        private RtfDocument m_rtfDocument;
        private List<Rtf2BitmapLine> m_lines;
        #endregion
    }
}
