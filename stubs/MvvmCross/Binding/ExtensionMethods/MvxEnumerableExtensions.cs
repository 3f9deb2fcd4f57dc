// Stand-in for MvvmCross 5.1 (not served): counting and indexing the untyped item lists views are bound to.
using System.Collections;

namespace MvvmCross.Binding.ExtensionMethods
{
    public static class MvxEnumerableExtensions
    {
        /// <summary>
        /// The number of items; none in a list that is not there.
        /// </summary>
        public static int Count(this IEnumerable items)
        {
            if (items == null)
            {
                return 0;
            }
            if (items is ICollection collection)
            {
                return collection.Count;
            }
            var count = 0;
            foreach (var unused in items)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// The item at the position; null when there is none.
        /// </summary>
        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items is IList list)
            {
                return position >= 0 && position < list.Count ? list[position] : null;
            }
            var index = 0;
            foreach (var item in items)
            {
                if (index++ == position)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
