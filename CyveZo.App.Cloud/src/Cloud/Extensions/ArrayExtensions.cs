namespace Cloud.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Compares this instance to a specified object and returns an integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as the specified object.
        /// </summary>
        /// <param name="array">The instance to compare</param>
        /// <param name="other">An object to compare to.</param>
        /// <returns>
        /// A signed number indicating the relative order of this instance and obj.
        /// </returns>
        public static int CompareTo(this byte[] array, byte[] other)
        {
            // Equal references, including two nulls, compare as equal. Otherwise null sorts before
            // any array.
            if (array == other)
            {
                return 0;
            }

            if (array == null)
            {
                return -1;
            }

            if (other == null)
            {
                return 1;
            }

            // Arrays of equal length are ordered byte by byte, using the first difference found.
            if (array.Length == other.Length)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    int result = array[i].CompareTo(other[i]);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                return 0;
            }

            // Arrays of different length are ordered by length alone, so {9} sorts before {0,0}
            // whatever their contents.
            return array.Length.CompareTo(other.Length);
        }
    }
}
