/*
 * Orders byte arrays so they can be sorted or compared. Null sorts before any array, and a shorter
 * array sorts before a longer one regardless of content. Arrays of equal length compare byte by
 * byte; for example, {1,3} against {1,5} returns a negative value at the second byte.
 */
namespace CyveZo.App.Cloud.Extensions
{
    static class ArrayExtensions
    {
        public static int CompareTo(this byte[] array, byte[] other)
        {
            // Same reference, including both being null, counts as equal without inspecting
            // contents.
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

            if (array.Length == other.Length)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    int cmp = array[i].CompareTo(other[i]);
                    if (cmp != 0)
                    {
                        return cmp;
                    }
                }

                // They are equal
                return 0;
            }

            return array.Length.CompareTo(other.Length);
        }
    }


}
