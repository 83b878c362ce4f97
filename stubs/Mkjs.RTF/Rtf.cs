// Stand-in for the Mkjs.RTF library, which no registry serves: only the members that NorbeRa's
// Song and Rtf2Bitmap call. The RTF is parsed by the RtfPipe package; this file turns its groups
// into one section of one page of paragraphs, each a list of runs of equally formatted text
// (\b \i \ul \strike \cf), split at \par; \line gives a line break and \tab a tab.
using System;
using System.Collections.Generic;
using System.Linq;
using RtfPipe;
using RtfPipe.Tokens;

namespace Mkjs.RTF
{
    public enum RtfProperties
    {
        Bold,
        Italic,
        Underline,
        StrikeThrough,
        FontColour,
    }

    public class RtfDestination
    {
        public virtual string PlainText
        {
            get { return string.Empty; }
        }
    }

    public class RtfReader
    {
        private readonly string m_rtf;

        public RtfReader(string rtf)
        {
            m_rtf = rtf;
        }

        public RtfDocument ReadGraph()
        {
            Document parsed = new Parser(m_rtf).Parse();
            var colours = new RtfColourTable(parsed.ColorTable);
            var document = new RtfDocument(colours, new RtfFontTable());
            var paragraphs = document.Sections[0].Pages[0].Paragraphs;
            paragraphs.Clear();
            paragraphs.Add(new RtfParagraph());
            ReadGroup(parsed, new Dictionary<RtfProperties, object>(), paragraphs, parsed.ColorTable);

            // A \par ends its paragraph; no paragraph follows the last one.
            if (paragraphs.Count > 1 && paragraphs[paragraphs.Count - 1].CharacterBlocks.Count == 0)
            {
                paragraphs.RemoveAt(paragraphs.Count - 1);
            }

            return document;
        }

        private static void ReadGroup(Group group, Dictionary<RtfProperties, object> format, List<RtfParagraph> paragraphs, List<ColorValue> colourTable)
        {
            foreach (IToken token in group.Contents)
            {
                if (token is Group inner)
                {
                    // Tables, style sheets and document information are not text.
                    if (inner.Destination == null || inner.Destination.Type != TokenType.HeaderTag)
                    {
                        ReadGroup(inner, new Dictionary<RtfProperties, object>(format), paragraphs, colourTable);
                    }
                }
                else if (token is TextToken text)
                {
                    paragraphs[paragraphs.Count - 1].Append(text.Value, format);
                }
                else if (token is LineBreak)
                {
                    paragraphs[paragraphs.Count - 1].Append("\r\n", format);
                }
                else if (token is Tab)
                {
                    paragraphs[paragraphs.Count - 1].Append("\t", format);
                }
                else if (token is ParagraphBreak)
                {
                    paragraphs.Add(new RtfParagraph());
                }
                else if (token is IsBold bold)
                {
                    format[RtfProperties.Bold] = bold.Value;
                }
                else if (token is IsItalic italic)
                {
                    format[RtfProperties.Italic] = italic.Value;
                }
                else if (token is IsUnderline underline)
                {
                    format[RtfProperties.Underline] = underline.Value;
                }
                else if (token is IsStrikethrough strike)
                {
                    format[RtfProperties.StrikeThrough] = strike.Value;
                }
                else if (token is ForegroundColor colour)
                {
                    format[RtfProperties.FontColour] = Math.Max(0, colourTable.IndexOf(colour.Value));
                }
            }
        }
    }

    public class RtfColourDefinition
    {
        public byte Red { get; internal set; }

        public byte Green { get; internal set; }

        public byte Blue { get; internal set; }
    }

    public class RtfColourTable : RtfDestination
    {
        private readonly List<RtfColourDefinition> m_colours;

        internal RtfColourTable(IEnumerable<ColorValue> colours)
        {
            m_colours = colours.Select(c => new RtfColourDefinition { Red = c.Red, Green = c.Green, Blue = c.Blue }).ToList();
        }

        public RtfColourDefinition GetColour(int index)
        {
            return m_colours[index];
        }
    }

    public class RtfFontTable : RtfDestination
    {
    }

    public class RtfDocument : RtfDestination
    {
        private readonly RtfColourTable m_colourTable;
        private readonly RtfFontTable m_fontTable;

        public RtfDocument(RtfColourTable colourTable, RtfFontTable fontTable)
        {
            m_colourTable = colourTable;
            m_fontTable = fontTable;
            Sections = new List<RtfSection> { new RtfSection() };
        }

        public List<RtfSection> Sections { get; private set; }

        public override string PlainText
        {
            get { return string.Join("\r\n", Sections.SelectMany(s => s.Pages).SelectMany(p => p.Paragraphs).Select(p => p.PlainText)); }
        }

        public RtfDestination FindDestination(string name)
        {
            switch (name)
            {
                case "colortbl":
                    return m_colourTable;
                case "fonttbl":
                    return m_fontTable;
                default:
                    return null;
            }
        }
    }

    public class RtfSection
    {
        public RtfSection()
        {
            Pages = new List<RtfPage> { new RtfPage() };
        }

        public List<RtfPage> Pages { get; private set; }
    }

    public class RtfPage
    {
        public RtfPage()
        {
            Paragraphs = new List<RtfParagraph> { new RtfParagraph() };
        }

        public List<RtfParagraph> Paragraphs { get; private set; }
    }

    public class RtfParagraph : ICloneable
    {
        public RtfParagraph()
        {
            CharacterBlocks = new List<RtfCharacter>();
        }

        public List<RtfCharacter> CharacterBlocks { get; private set; }

        public string PlainText
        {
            get { return string.Concat(CharacterBlocks.Select(c => c.PlainText)); }
        }

        public object Clone()
        {
            var clone = new RtfParagraph();
            clone.CharacterBlocks.AddRange(CharacterBlocks.Select(c => new RtfCharacter(c.PlainText, c.Properties)));
            return clone;
        }

        internal void Append(string text, Dictionary<RtfProperties, object> format)
        {
            RtfCharacter last = CharacterBlocks.LastOrDefault();
            if (last != null && last.Properties.Count == format.Count && !last.Properties.Except(format).Any())
            {
                last.PlainText += text;
            }
            else
            {
                CharacterBlocks.Add(new RtfCharacter(text, format));
            }
        }
    }

    public class RtfCharacter
    {
        internal RtfCharacter(string text, Dictionary<RtfProperties, object> properties)
        {
            PlainText = text;
            Properties = new Dictionary<RtfProperties, object>(properties);
        }

        public string PlainText { get; internal set; }

        internal Dictionary<RtfProperties, object> Properties { get; private set; }

        public bool Bold
        {
            get { return HasProperty(RtfProperties.Bold) && GetProperty<bool>(RtfProperties.Bold); }
        }

        public bool Italic
        {
            get { return HasProperty(RtfProperties.Italic) && GetProperty<bool>(RtfProperties.Italic); }
        }

        public bool Underline
        {
            get { return HasProperty(RtfProperties.Underline) && GetProperty<bool>(RtfProperties.Underline); }
        }

        public bool HasProperty(RtfProperties property)
        {
            return Properties.ContainsKey(property);
        }

        public T GetProperty<T>(RtfProperties property)
        {
            return (T)Properties[property];
        }
    }
}
