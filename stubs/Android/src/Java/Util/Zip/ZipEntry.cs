// Stand-in for Mono.Android (not served): Java.Util.Zip.ZipEntry, a file in a zip archive.
namespace Java.Util.Zip
{
    public class ZipEntry : Lang.Object
    {
        public ZipEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
