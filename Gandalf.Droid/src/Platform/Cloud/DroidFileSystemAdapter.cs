/*
 * File access for persistence code. Each file name is resolved against the user's Personal folder
 * before the System.IO call, and reads return null instead of failing when the file is missing.
 */
using System;
using System.IO;

namespace Gandalf.Droid.Platform.Cloud
{
    public class DroidFileSystemAdapter : global::Persistence.IFileSystemAdapter
    {
        public void WriteText(string fileName, string text)
        {
            File.WriteAllText(GetFilePath(fileName), text);
        }

        public string ReadText(string fileName)
        {
            var filePath = GetFilePath(fileName);

            // A missing file gives null rather than a FileNotFoundException, so callers must treat
            // null as meaning no stored text.
            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.ReadAllText(filePath);
        }

        public void WriteAllBytes(string fileName, byte[] data)
        {
            File.WriteAllBytes(GetFilePath(fileName), data);
        }

        public byte[] ReadAllBytes(string fileName)
        {
            var filePath = GetFilePath(fileName);
            return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
        }

        public bool Exists(string fileName)
        {
            return File.Exists(GetFilePath(fileName));
        }

        public void Delete(string fileName)
        {
            File.Delete(GetFilePath(fileName));
        }

        public string GetFullPath(string fileName)
        {
            return GetFilePath(fileName);
        }

        /// <summary>
        /// Path.Combine places the name under the folder, so "a.json" becomes
        /// &lt;Personal&gt;/a.json; a rooted fileName is returned unchanged.
        /// </summary>
        private static string GetFilePath(string fileName)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, fileName);
        }
    }
}
