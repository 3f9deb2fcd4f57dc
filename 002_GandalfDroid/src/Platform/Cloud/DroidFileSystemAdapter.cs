using System;
using System.IO;

namespace Gandalf.Droid.Platform.Cloud
{
    /// <summary>
    /// All names resolve inside the app's Personal folder. A fileName containing path separators or
    /// an absolute path is not confined, because Path.Combine returns an absolute second argument
    /// unchanged.
    /// </summary>
    public class DroidFileSystemAdapter : global::Cloud.IFileSystemAdapter
    {
        public void WriteText(string fileName, string text)
        {
            File.WriteAllText(GetFilePath(fileName), text);
        }

        public string ReadText(string fileName)
        {
            var filePath = GetFilePath(fileName);

            if (!File.Exists(filePath))
            {
                // A missing file reads as null, not an empty string, so callers can tell "never
                // written" apart from "written empty".
                return null;
            }

            return File.ReadAllText(filePath);
        }

        private static string GetFilePath(string fileName)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, fileName);
        }
    }
}
