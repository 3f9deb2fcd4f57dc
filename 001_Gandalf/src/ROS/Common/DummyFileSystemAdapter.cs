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
    }
}
