// Stand-in for Mono.Android (not served): Android.Content.Res.AssetManager, the files packed with the app.
namespace Android.Content.Res
{
    /// <summary>
    /// The assets packed with the app, as its resource table holds them.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// The packed asset of that name; one the app does not pack is not found.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            using (var asset = ResourceTable.App.Asset(fileName) ?? throw new Java.IO.FileNotFoundException(fileName))
            {
                return new AssetFileDescriptor(asset.Length);
            }
        }
    }
}
