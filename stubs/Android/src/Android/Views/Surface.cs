// Stand-in for Mono.Android (not served): Android.Views.Surface, a buffer a producer draws into.
using Android.Graphics;

namespace Android.Views
{
    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture)
        {
            SurfaceTexture = surfaceTexture;
        }

        public SurfaceTexture SurfaceTexture { get; }
    }
}
