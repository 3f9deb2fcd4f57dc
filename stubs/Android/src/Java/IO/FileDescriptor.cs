// Stand-in for Mono.Android (not served): Java.IO.FileDescriptor, an open file.
namespace Java.IO
{
    public sealed class FileDescriptor : Lang.Object
    {
    }
}
