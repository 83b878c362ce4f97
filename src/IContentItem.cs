using System;

namespace NorbeRa
{
    /*
     * An interface for a class that represents an item of content that can be added
     * to a schedule. The content could be a song, a segment of scripture, an image...
     */
    public interface IContentItem : IRenderable, ICloneable, IEquatable<IContentItem>
    {
        void SerialiseToSchedule(System.Xml.XmlDocument document, System.Xml.XmlElement content);
        int ItemCount { get; }
        int SelectedItem { get; set; }
    }

    /// <summary>
    /// Flags combine with bitwise OR, for example Title | Lyrics is 0x05; None sets no flag.
    /// </summary>
    [Flags]
    public enum SongSearchMode
    {
        None = 0,
        Title = 0x01,
        Authors = 0x02,
        Lyrics = 0x04,
        Properties = 0x08,
    }
}
