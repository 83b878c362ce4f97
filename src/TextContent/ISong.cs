using System;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using System.Collections.Generic;

namespace NorbeRa.TextContent
{
    /*
     * An interface for a class that represents a song that can be added to a
     * schedule.
     */
    public interface ISong : ITextContent, IContentItem, IMultiItemContent, IPlayable
    {
        /*
         * Gets or sets the title of the song; used as the primary identifier
         */
        string Title { get; set; }

        /*
         * Gets or sets the authors of the song, used as a secondary identifier
         */
        string Authors { get; set; }

        /*
         * Gets or sets the copyright information for the song
         */
        string Copyright { get; set; }

        /*
         * Gets or sets the lyrics of the song, the main content
         */
        string Lyrics { get; set; }

        /*
         * Gets or sets an extra user-defined property of the song, can be
         * anything but should be short. Not an essential part of song
         * functioning
         */
        string Key { get; set; }

        /*
         * Gets or sets a file name for a soundtrack that plays with a song.
         * The file needs to exist to be added
         */
        string StoreSoundTrackFileName { get; set; }

        /*
         * Gets a list of properates that can be defined by the user
         */
        List<SongProperty> CustomProperties { get; }

        /*
         * Unique song Id
         */
        Guid UniqueId { get; set; }

        /*
         * Serialise a song to file, to be stored in a song data base folder
         */
        string SaveToFolder(string path);

        /*
         * Updates the song to match the parameter contents
         */
        void Update(ISong source);

        /*
         * Determines whether or not this song matches the specified criteria,
         * useful for search items
         */
        bool Matches(string searchText, SongSearchMode searchMode, string searchProp);
    }

}
