// Stand-in for Mono.Android (not served): Android.Graphics.Shader, what fills a paint's shapes.
namespace Android.Graphics
{
    public class Shader : Java.Lang.Object
    {
    }
}
