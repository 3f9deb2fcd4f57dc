// Stand-in for Mono.Android (not served): Android.Text.Method.ScrollingMovementMethod, text that scrolls.
namespace Android.Text.Method
{
    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}
