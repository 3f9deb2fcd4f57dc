// Stand-in for Mono.Android (not served): Android.Webkit.WebViewClient, what a web view asks of the app.
namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>
        /// Whether the app takes the link itself; by default the web view loads it.
        /// </summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }
}
