// Stand-in for Mono.Android (not served): Android.Webkit.WebViewClient, what a web view asks of the app.

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
    }
}
