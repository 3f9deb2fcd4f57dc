// Stand-in for Mono.Android (not served): Android.Views.Surface, a buffer a producer draws into.

namespace Android.Views
{
    public class Surface : Java.Lang.Object
    {
    }
}
