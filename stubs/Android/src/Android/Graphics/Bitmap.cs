// Stand-in for Mono.Android (not served): Android.Graphics.Bitmap, an image in memory.
namespace Android.Graphics
{
    /// <summary>
    /// Has a size and a config; its pixels are not kept (the host draws nothing).
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, Config config)
        {
            Width = width;
            Height = height;
            _config = config;
        }

        public int Width { get; }

        public int Height { get; }

        private readonly Config _config;

        public Config GetConfig() => _config;

        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config);

        /// <summary>
        /// The part of the source at x, y of the given size.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return new Bitmap(width, height, source._config);
        }

        public void Recycle() => IsRecycled = true;

        /// <summary>
        /// The host keeps no pixels, so there is nothing to fill.
        /// </summary>
        public void EraseColor(int c)
        {
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();

            public static readonly Config Rgb565 = new Config();

            public static readonly Config Alpha8 = new Config();

            private Config()
            {
            }
        }
    }
}
