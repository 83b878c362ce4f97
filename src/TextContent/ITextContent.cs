/*
 * Text content carrying text and background options, plus a FullCompare against other text
 * content.
 */
using NorbeRa.Overlays;
using NorbeRa.Configuration;

namespace NorbeRa.TextContent
{
    public interface ITextContent : IContentItem
    {
        TextOptions Options { get; set; }
        BackgroundOptions BackgroundOptions { get; set; }
        bool FullCompare(ITextContent other);
    }
}
