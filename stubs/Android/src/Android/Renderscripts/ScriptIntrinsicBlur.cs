// Stand-in for Mono.Android (not served): Android.Renderscripts.ScriptIntrinsicBlur, a blur kernel.

namespace Android.Renderscripts
{
    public class ScriptIntrinsicBlur : Java.Lang.Object
    {
    }
}
