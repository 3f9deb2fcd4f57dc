// Stand-in for Xamarin.Essentials (served 1.8.1 throws on this platform): the app's cache folder.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// A folder under the machine's temporary folder, made on first use.
        /// </summary>
        public static string CacheDirectory =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Gandalf", "cache")).FullName;
    }
}
