/*
 * Content made of several parts, each exposed as a string in Items.
 */
using System.Collections.Generic;

namespace NorbeRa
{
    public interface IMultiItemContent : IContentItem
    {
        IEnumerable<string> Items { get; }
    }
}
