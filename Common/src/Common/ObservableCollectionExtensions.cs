using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Common
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Replaces the content of the collection with the given items, in their order.
        /// </summary>
        public static void Reload<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // the items may be read from the collection itself
            var newItems = items.ToList();
            collection.Clear();
            foreach (var item in newItems)
            {
                collection.Add(item);
            }
        }

        public static void Reload<T>(this ObservableCollection<T> collection, params T[] items)
        {
            collection.Reload((IEnumerable<T>)items);
        }
    }
}
