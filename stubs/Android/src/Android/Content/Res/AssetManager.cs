// Stand-in for Mono.Android (not served): Android.Content.Res.AssetManager, the files packed with the app.
namespace Android.Content.Res
{
    /// <summary>
    /// The host packs no asset files with the app.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// No asset is packed, so none is found.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName) => throw new Java.IO.FileNotFoundException(fileName);
    }
}
