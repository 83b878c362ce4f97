using System;

namespace NorbeRa.TextContent
{
    /// <summary>
    /// Thrown when the lyrics of a song can't be read.
    /// </summary>
    public class CorruptedSongException : NorbeRaException
    {
        /// <summary>
        /// The message names the song by title, so song must not be null.
        /// </summary>
        public CorruptedSongException(Song song, Exception innerException)
            : base(string.Format("The lyrics of the song '{0}' can't be read.", song.Title), innerException)
        {
        }
    }
}
