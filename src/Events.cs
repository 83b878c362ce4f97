/*
 * Event data that carries the content item whose change is being reported; the item is set once in
 * the constructor and is read-only to handlers.
 */
using System;

namespace NorbeRa
{
    #region Custom EventArgs Classes
    public sealed class ContentItemChangedEventArgs : EventArgs
    {
        #region Constructor
        public ContentItemChangedEventArgs(IContentItem contentItem)
        {
            ContentItem = contentItem;
        }
        #endregion

        #region Properties
        public IContentItem ContentItem { get; private set; }
        #endregion
    }
    #endregion Custom EventArgs Classes
}
