/*
 * Keyed store of navigation state items, each of which carries its own Id. StartNew creates an
 * item for a key but stores it only if the key is free. Subclasses overwrite entries through the
 * protected setter, Add and AddRange.
 */
using System.Collections.Generic;

namespace Gandalf.Classes
{
    public class NavigationStateManager<TKey, TValue> where TValue : INavigationStateManagerItem<TKey>, new()
    {
        protected Dictionary<TKey, TValue> Items => items;

        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        public NavigationStateManager()
        {
        }

        public TValue this[TKey id]
        {
            get
            {
                // An unknown id throws KeyNotFoundException; use TryGetItem to probe first.
                return items[id];
            }
            protected set
            {
                items[id] = value;
            }
        }

        public TValue StartNew(TKey id)
        {
            // For example, a second StartNew(5) returns a fresh item that is not stored, while the
            // indexer still returns the first item for 5.
            var tag = new TValue() { Id = id };
            if (!items.ContainsKey(id))
            {
                items[id] = tag;
            }
            return tag;
        }

        public bool TryGetItem(TKey id, out TValue result)
        {
            return items.TryGetValue(id, out result);
        }

        protected void Add(TKey key, TValue value)
        {
            items[key] = value;
        }

        protected void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs)
        {
            foreach (var pair in keyValuePairs)
            {
                items[pair.Key] = pair.Value;
            }
        }

        public bool Remove(TKey id)
        {
            return items.Remove(id);
        }

        public bool Remove(TValue item)
        {
            // Removes by the item's Id, so whatever is stored under that key is removed, even a
            // different instance.
            return Remove(item.Id);
        }
    }
}
