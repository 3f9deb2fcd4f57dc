// Stand-in for Mono.Android (not served): Android.Graphics.ColorFilter, changes the colours a paint draws.
namespace Android.Graphics
{
    public class ColorFilter : Java.Lang.Object
    {
    }
}
