// Stand-in for Mono.Android (not served): Java.IO.File, a path in the file system.
namespace Java.IO
{
    public class File : Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
