// Stand-in for Mono.Android (not served): Android.Graphics.SurfaceTexture, images from a stream, as a texture.
namespace Android.Graphics
{
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName)
        {
        }

        public bool IsReleased { get; private set; }

        public void Release() => IsReleased = true;
    }
}
