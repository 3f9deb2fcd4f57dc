/*
 * Keeps an observable list of cache items that can be saved to and loaded from a JSON file. Items
 * are matched by an identity test that each subclass defines. Reload swaps in a whole new list,
 * while Update merges items into the existing one. In both, an existing item that implements
 * IReplacementHandler decides what replaces it, and IsNew marks items not seen before. The file
 * adapter comes from the MvvmCross container, or is a dummy adapter if resolving it throws.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Common.Logging;
using Newtonsoft.Json;
using Persistence;
using System.Collections.Generic;
using Common;
using MvvmCross.Platform;
using MvvmCross;

namespace Gandalf.Classes
{
    public class ItemCacheBase
    {
        private static readonly Lazy<IFileSystemAdapter> fileAdapterLazy = new Lazy<IFileSystemAdapter>(() =>
        {
            try
            {
                return Mvx.GetSingleton<IFileSystemAdapter>();
            }
            catch (Exception)
            {
                // The fallback lets the cache be constructed even when no adapter is registered.
                return new Gandalf.ROS.Common.DummyFileSystemAdapter();
            }
        });

        protected static IFileSystemAdapter FileSystemAdapter { get { return fileAdapterLazy.Value; } }
    }

    public abstract class AbstractItemCache<T> : ItemCacheBase where T : class, ICacheItem
    {
        public ObservableCollection<T> Items { get; set; } = new ObservableCollection<T>();

        public AbstractItemCache(string filename)
        {
            Filename = filename;
        }

        protected string Filename { get; set; }

        public virtual void Save()
        {
            FileSystemAdapter.WriteText(Filename, JsonConvert.SerializeObject(Items));
        }

        public void Reload(IEnumerable<T> replacementItems)
        {
            var newItems = replacementItems.Select(i =>
            {
                var item = i;
                // Matching is a linear search of the current list for each replacement item.
                var existing = Items.FirstOrDefault(x => AreSameIdentity(item, x));
                var existingHandler2 = existing as IReplacementHandler<T>;
                if (existingHandler2 != null)
                {
                    item = existingHandler2.Replace(item);
                }
                // For example, a replacement that matches an existing item with IsNew false stays
                // not new. One with no match, or one that matches an item still marked new, is
                // new.
                item.IsNew = existing == null || existing.IsNew;
                return item;
            });
            Items.Reload(newItems);
        }

        protected abstract bool AreSameIdentity(T a, T b);

        public void Update(IEnumerable<T> updateItems)
        {
            foreach (var item in updateItems)
            {
                var existing = Items.FirstOrDefault(x => AreSameIdentity(item, x));
                if (existing != null)
                {
                    // Unlike Reload, a matched item's IsNew is left as the incoming or
                    // handler-returned item has it.
                    Replace(existing, item);
                }
                else
                {
                    item.IsNew = true;
                    Items.Add(item);
                }
            }
        }

        void Replace(T existing, T item)
        {
            var adjustedItem = item;
            var existingHandler = existing as IReplacementHandler<T>;
            if (existingHandler != null)
            {
                adjustedItem = existingHandler.Replace(item);
            }
            // With the class constraint this is a reference comparison. If the handler returns the
            // existing instance, the list is not touched and no change notification is raised.
            if (adjustedItem != existing)
            {
                var index = Items.IndexOf(existing);
                Items[index] = adjustedItem;
            }
        }

        /// <summary>
        /// Returns a new collection and does not touch Items. A missing file gives an empty
        /// collection.
        /// </summary>
        protected virtual ObservableCollection<T> Load()
        {
            var text = FileSystemAdapter.ReadText(Filename);
            var items = new ObservableCollection<T>();
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // JSON text "null" deserializes to null, and that null is returned as is.
                    items = JsonConvert.DeserializeObject<ObservableCollection<T>>(text);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to convert '{0}' due to {1} - ignoring to recreate", Filename, ex.Message);
                }
            }
            return items;
        }

        static readonly ILogger logger = LogProvider.LogManager.GetLogger<AbstractItemCache<T>>();
    }
}
