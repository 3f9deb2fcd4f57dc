using System.Collections.Generic;

namespace Common.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Replaces the content of the collection with the given items.
        /// </summary>
        public static void Reload<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
