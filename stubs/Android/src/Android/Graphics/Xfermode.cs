// Stand-in for Mono.Android (not served): Android.Graphics.Xfermode and PorterDuffXfermode, how a paint blends with what is drawn.
namespace Android.Graphics
{
    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
            Mode = mode;
        }

        public PorterDuff.Mode Mode { get; }
    }
}
