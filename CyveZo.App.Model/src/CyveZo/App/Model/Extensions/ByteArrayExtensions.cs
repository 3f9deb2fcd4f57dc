using System.Linq;

namespace Model.Extensions
{
    /// <summary>
    /// Helper methods for byte arrays
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static bool ContainsOnlyZeros(this byte[] byteArray)
        {
            // An empty array returns true, and a null array throws ArgumentNullException.
            return byteArray.All(
                value => value == 0);
        }
    }
}
