/*
 * Abstracts file operations keyed by a file name, which GetFullPath turns into a location.
 */
namespace Persistence
{
    public interface IFileSystemAdapter
    {
        void WriteText(string fileName, string text);
        string ReadText(string fileName);
        void WriteAllBytes(string fileName, byte[] data);
        byte[] ReadAllBytes(string fileName);
        bool Exists(string fileName);
        void Delete(string fileName);
        string GetFullPath(string fileName);
    }
}
