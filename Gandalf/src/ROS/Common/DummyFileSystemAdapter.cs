/*
 * Satisfies IFileSystemAdapter without storing anything: reads yield null, writes and deletes are
 * dropped, and Exists always reports false.
 */
using Persistence;

namespace Gandalf.ROS.Common
{
    /// <summary>
    /// Reads always return null and writes are dropped.
    /// </summary>
    public class DummyFileSystemAdapter : IFileSystemAdapter
    {
        public string ReadText(string fileName)
        {
            return null;
        }

        public void WriteText(string fileName, string text)
        {

        }

        public void WriteAllBytes(string fileName, byte[] data)
        {
        }

        public byte[] ReadAllBytes(string fileName)
        {
            return null;
        }

        /// <summary>
        /// A caller that checks Exists before reading never reaches the null reads.
        /// </summary>
        public bool Exists(string fileName)
        {
            return false;
        }

        public void Delete(string fileName)
        {
        }

        /// <summary>
        /// The name comes back unchanged, since no directory is applied to it.
        /// </summary>
        public string GetFullPath(string fileName)
        {
            return fileName;
        }
    }
}
