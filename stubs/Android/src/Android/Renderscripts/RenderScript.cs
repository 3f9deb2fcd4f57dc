// Stand-in for Mono.Android (not served): Android.Renderscripts.RenderScript, runs image kernels.

namespace Android.Renderscripts
{
    public class RenderScript : Java.Lang.Object
    {
    }
}
