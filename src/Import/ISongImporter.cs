/*
 * Imports songs from one or many paths into the Songs list, with a file filter and a multi-select
 * flag for picking input.
 */
using NorbeRa.TextContent;
using System.Collections.Generic;

namespace NorbeRa.Import
{
    public interface ISongImporter
    {
        string DisplayName { get; }
        void Import(string path);
        void Import(IEnumerable<string> paths);
        List<ISong> Songs { get; }
        string Filter { get; }
        bool MultiSelect { get; }
    }
}
