// Stand-in for Mono.Android (not served): Android.Renderscripts.RenderScript, runs image kernels.
using Android.Content;

namespace Android.Renderscripts
{
    public class RenderScript : Java.Lang.Object
    {
        private RenderScript()
        {
        }

        public static RenderScript Create(Context ctx) => new RenderScript();
    }
}
