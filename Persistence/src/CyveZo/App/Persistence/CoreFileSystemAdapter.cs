/*
 * Maps bare file names onto files under a LibraryPath chosen by each subclass, and forwards reads,
 * writes, existence checks and deletes to System.IO.File. Every member resolves the name through
 * GetFullPath first, so all operations work in the same directory.
 */
using System.IO;
using Persistence;

namespace CyveZo.App.Persistence
{
    public abstract class CoreFileSystemAdapter: IFileSystemAdapter
    {
        public abstract string LibraryPath { get; }

        public void Delete(string fileName)
        {
            File.Delete(GetFullPath(fileName));
        }

        public bool Exists(string fileName)
        {
            return File.Exists(GetFullPath(fileName));
        }

        /// <summary>
        /// Path.Combine returns fileName unchanged when it is itself rooted, so an absolute name
        /// bypasses LibraryPath.
        /// </summary>
        public string GetFullPath(string fileName)
        {
            return Path.Combine(LibraryPath, fileName);
        }

        public byte[] ReadAllBytes(string fileName)
        {
            // A missing file yields null instead of an exception.
            if (!Exists(fileName))
            {
                return null;
            }
            return File.ReadAllBytes(GetFullPath(fileName));
        }

        public string ReadText(string fileName)
        {
            if (!Exists(fileName))
            {
                return null;
            }

            return File.ReadAllText(GetFullPath(fileName));
        }

        public void WriteAllBytes(string fileName, byte[] data)
        {
            File.WriteAllBytes(GetFullPath(fileName), data);
        }

        public void WriteText(string fileName, string text)
        {
            File.WriteAllText(GetFullPath(fileName), text);
        }
    }
}
