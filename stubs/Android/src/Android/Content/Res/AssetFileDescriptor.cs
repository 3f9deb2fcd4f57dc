// Stand-in for Mono.Android (not served): Android.Content.Res.AssetFileDescriptor, a part of an asset file.
namespace Android.Content.Res
{
    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(long length)
        {
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; } = new Java.IO.FileDescriptor();

        public long StartOffset { get; }

        public long Length { get; }
    }
}
