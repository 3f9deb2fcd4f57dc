// Stand-in for Mono.Android (not served): Java.IO.FileNotFoundException.
namespace Java.IO
{
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
