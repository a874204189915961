/*
 * Keeps a list of library containers, with only Items written by XmlSerializer. Adds and removes
 * also go up the Parent chain, so a parent collection gathers its children's items under its own
 * uniqueness rule. One cursor, lastFindItemIndex, is shared by lookup and insertion: FindItem
 * starts just after the last hit and wraps around, new items go right after the cursor, and
 * removals shift it back. List changes happen under a lock on Items, and the events are raised
 * after the lock is released, on the caller's thread; the Silent clear variants raise nothing.
 */
using System;
using System.Collections.Generic;
using DMCStack.Common;
using System.Xml.Serialization;
using System.Linq;
using DMCStack.Utils;

namespace DMCStack.MediaServerAggregation
{
    public class LibraryCollection
    {
        /// <summary>
        /// -1 means no previous hit, so the next search starts at index 0 and the next insert goes
        /// to index 0.
        /// </summary>
        private int lastFindItemIndex = -1;
        private ILog logger = FileLogger.Instance;
        [field:XmlIgnore]
        public event EventHandler<LibraryAggregationEventArgs> ItemAdded;
        [field: XmlIgnore]
        public event EventHandler<LibraryAggregationEventArgs> ItemRemoved;
        [field: XmlIgnore]
        public event EventHandler ServerItemCleared;
        [field: XmlIgnore]
        public event EventHandler AllItemCleared;

        public LibraryCollection()
        {
            // Null Parent marks the top of the chain; CheckUniqueItem off lets duplicates in.
            Parent = null;
            CheckUniqueItem = false;
            Items = new List<LibraryContainer>();
        }

        [XmlIgnore]
        public LibraryCollection Parent { get; set; }
        [XmlIgnore]
        public bool CheckUniqueItem { get; set; }
        [XmlElement]
        public List<LibraryContainer> Items { get; set; }
        
        /// <summary>
        /// The parent gets the item even when this collection rejected it as a duplicate, because
        /// AddUniqueItem's result is ignored; the parent then applies its own rule.
        /// </summary>
        public void AddItem(LibraryContainer lc)
        {
            if (!CheckUniqueItem)
                AddItemToLibrary(lc);
            else
                AddUniqueItem(lc);

            if (Parent != null)
                Parent.AddItem(lc);
        }

        /// <summary>
        /// The parent is asked to remove the item whether or not it was found here.
        /// </summary>
        public void RemoveItem(LibraryContainer lc)
        {
            RemoveItemFromLibrary(lc);

            if (Parent != null)
                Parent.RemoveItem(lc);
        }

        /// <summary>
        /// Builds a new list on each call, so changing it does not touch Items.
        /// </summary>
        public List<LibraryContainer> GetMusicItem()
        {
            return Items.Where(lc => lc.IsMusicItem).ToList();
        }

        public List<LibraryContainer> GetVideoItem()
        {
            return Items.Where(lc => lc.IsVideoItem).ToList();
        }

        public List<LibraryContainer> GetPhotoItem()
        {
            return Items.Where(lc => lc.IsPhotoItem).ToList();
        }
        

        /// <summary>
        /// The parent receives the whole collection and filters it by its own rule. Any exception
        /// is logged and swallowed, so items added before it stay, and the parent is not updated.
        /// </summary>
        public void AddCollection(LibraryCollection collection)
        {
            try
            {
                logger.Log(LogLevel.DEBUG, "{0}:LibraryCollection.AddCollection - Enter", Environment.TickCount);
                if (CheckUniqueItem)
                {
                    foreach(LibraryContainer item in collection.Items)
                    {
                        AddUniqueItem(item);
                    }
                    logger.Log(LogLevel.DEBUG, "{0}:LibraryCollection.AddCollection - Added unique item", Environment.TickCount);
                }
                else
                {
                    foreach (LibraryContainer item in collection.Items)
                    {
                        AddItemToLibrary(item);
                    }
                    logger.Log(LogLevel.DEBUG, "{0}:LibraryCollection.AddCollection - Added new item", Environment.TickCount);
                }
                    

                if(Parent != null)
                    Parent.AddCollection(collection);
            }
            catch(Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "{0}:LibraryCollection.AddCollection ::" + ex);
            }
        }

        public bool UpdateItem(UPNPAVTOOLKITlib.IUPnPObject obj)
        {
            // Found through the circular search, so a repeated or neighbouring id is usually hit
            // on the first try.
            LibraryContainer updated = FindItem(obj.Id);

            if (updated != null)
            {
                updated.InternalObject = obj;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// inStorageFolder picks which of the two paths the new path replaces; the object is
        /// replaced either way.
        /// </summary>
        public bool UpdateItem(UPNPAVTOOLKITlib.IUPnPObject obj, string path, bool inStorageFolder)
        {
            LibraryContainer updated = FindItem(obj.Id);

            if (updated != null)
            {
                updated.InternalObject = obj;
                if(inStorageFolder)
                    updated.StoragePath = path;
                else
                    updated.LibraryPath = path;

                return true;
            }
            else
                return false;
        }

        public bool UpdateItem(string id, string path, bool inStorageFolder)
        {
            LibraryContainer updated = FindItem(id);

            if (updated != null)
            {
                if (inStorageFolder)
                    updated.StoragePath = path;
                else
                    updated.LibraryPath = path;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Example: five items and cursor 3 try indexes 4, 0, 1, 2, 3; with cursor 4, index 5 is
        /// past the end, so the search starts at 0. Ids are compared case-sensitively, and with
        /// duplicate ids the one found depends on the cursor.
        /// </summary>
        public LibraryContainer FindItem(string id)
        {
            if (Items.Count == 0)
                return null;

            int nextTrial = lastFindItemIndex + 1;
            // Also covers a cursor left past the end, for example after Items was replaced through
            // its setter.
            if (Items.Count - 1 < nextTrial)
                nextTrial = 0;

            int start = nextTrial;
            do
            {
                if (Items[nextTrial].Id.Equals(id))
                {
                    // Remembering the hit lets the next lookup of the following item succeed at
                    // once.
                    lastFindItemIndex = nextTrial;
                    return Items[nextTrial];
                }
                nextTrial++;
                if (Items.Count - 1 < nextTrial)
                    nextTrial = 0;
            } while (nextTrial != start);

            return null;
        }

        public bool UniqueItem(LibraryContainer item)
        {
            // Only UniqueTag is compared; an empty collection always reports the item as unique.
            if (Items.FirstOrDefault(lc => lc.UniqueTag.Equals(item.UniqueTag)) != null)
                return false;
            else
                return true;
        }

        public void ClearServerItems(string udn)
        {
            ClearServerItemsFromLibrary(udn, false);
        }

        /// <summary>
        /// Same removal as ClearServerItems but without raising ServerItemCleared.
        /// </summary>
        public void SilentClearServerItems(string udn)
        {
            ClearServerItemsFromLibrary(udn, true);
        }

        public void ClearAllItems()
        {
            ClearAllItemsFromLibrary(false);
        }

        public void SilentClearAllItems()
        {
            ClearAllItemsFromLibrary(true);
        }

        /// <summary>
        /// Reports whether the item went in; a matching UniqueTag already present leaves the list
        /// unchanged.
        /// </summary>
        private bool AddUniqueItem(LibraryContainer item)
        {
            if (UniqueItem(item))
            {
                AddItemToLibrary(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void AddItemToLibrary(LibraryContainer item)
        {
            lock (Items)
            {
                // Inserts after the cursor and moves the cursor onto the new item, so a run of
                // adds keeps its order. Example: after a hit at index 2 in five items, the new
                // item goes to 3 and the old 3 and 4 move up. Insert throws if the cursor is past
                // Count.
                Items.Insert(++lastFindItemIndex, item);
            }
            if(ItemAdded != null)
                ItemAdded(this, new LibraryAggregationEventArgs(item, null));
        }

        private void RemoveItemFromLibrary(LibraryContainer item)
        {
            bool removed;
            lock (Items)
            {
                // Remove drops the first element equal to the item; the cursor then moves back one
                // wherever that element was, and never below -1.
                removed = Items.Remove(item);
                if (removed)
                {
                    lastFindItemIndex--;
                    if (lastFindItemIndex < -1)
                        lastFindItemIndex = -1;
                }
            }
            // No event when nothing was removed.
            if(removed && ItemRemoved != null)
                ItemRemoved(this, new LibraryAggregationEventArgs(null, item));
        }

        private void ClearServerItemsFromLibrary(string udn, bool silent)
        {
            lock (Items)
            {
                // Walking backwards means RemoveAt only shifts elements that have already been
                // checked.
                for (int i = Items.Count - 1; 0 <= i; i--)
                {
                    // Items without a Server are never removed by a server clear.
                    if (Items[i].Server != null && Items[i].Server.UniqueDeviceName.Equals(udn))
                    {
                        Items.RemoveAt(i);
                        // Example: cursor 3 and index 1 removed gives cursor 2, still on the same
                        // item.
                        if (i <= lastFindItemIndex)//deleting previous item
                        {
                            lastFindItemIndex--;
                            if (lastFindItemIndex < -1)
                                lastFindItemIndex = -1;
                        }
                    }
                }
            }
            // Raised even when no item matched the udn, unless silent.
            if(ServerItemCleared != null && !silent)
                ServerItemCleared(this, new EventArgs());
        }

        private void ClearAllItemsFromLibrary(bool silent)
        {
            lock (Items)
            {
                Items.Clear();
                // Reset so the next search and insert start from index 0.
                lastFindItemIndex = -1;
            }
            if(AllItemCleared != null && !silent)
                AllItemCleared(this, new EventArgs());
        }
    }
}
