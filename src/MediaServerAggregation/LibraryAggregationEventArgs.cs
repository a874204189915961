/*
 * Carries the container involved in a LibraryCollection change: an add fills only NewItem, a
 * removal fills only OldItem.
 */
using System;
using DMCStack.Common;

namespace DMCStack.MediaServerAggregation
{
    public class LibraryAggregationEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves both items null.
        /// </summary>
        public LibraryAggregationEventArgs() : base()
        {

        }

        public LibraryAggregationEventArgs(LibraryContainer newItem, LibraryContainer oldItem)
        {
            NewItem = newItem;
            OldItem = oldItem;
        }

        public LibraryContainer NewItem { get; set; }
        public LibraryContainer OldItem { get; set; }
    }
}
