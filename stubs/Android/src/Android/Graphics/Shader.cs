// Stand-in for Mono.Android (not served): Android.Graphics.Shader, what fills a paint's shapes.
namespace Android.Graphics
{
    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            public static readonly TileMode Clamp = new TileMode();
            public static readonly TileMode Repeat = new TileMode();
            public static readonly TileMode Mirror = new TileMode();

            private TileMode()
            {
            }
        }
    }
}
