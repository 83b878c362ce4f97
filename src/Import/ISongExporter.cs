/*
 * Exports a list of songs to a path, calling back with song names as it goes; SelectDestination
 * picks the path.
 */
using System.Collections.Generic;
using NorbeRa.TextContent;

namespace NorbeRa.Import
{
    public delegate void ExportedSongCallback(string songName);

    public interface ISongExporter
    {
        string DisplayName { get; }
        void Export(List<ISong> songs, string path, ExportedSongCallback callback);
        string SelectDestination();
    }
}
