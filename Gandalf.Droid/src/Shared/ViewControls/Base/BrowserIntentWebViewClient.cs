using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;

namespace Gandalf.Droid.Shared.ViewControls.Base
{
    /// <summary>
    /// https://github.com/xamarin/recipes/tree/master/Recipes/android/controls/webview/launch_browser_to_load_url
    /// Used to intercept requests made within WebView, prompt to launch default browser to make request. Default behaviour is that browser will not launch.
    /// </summary>
    public class BrowserIntentWebViewClient : WebViewClient
    {
        public BrowserIntentWebViewClient()
        {
        }
        /// <summary>
        /// Only http and https links are handed to an external app through ACTION_VIEW; any other
        /// scheme, or a null url, returns false so the WebView loads it itself.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (url != null)
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    // Every occurrence of "localhost/" is removed before the url is parsed.
                    url = url.Replace("localhost/", "");
                    var uri = Uri.Parse(url);

                    view.Context.StartActivity(new Intent(Intent.ActionView, uri));
                    // Returning true stops the WebView from loading the link itself.
                    return true;    // handled regardless; no further processing
                }
            }


            return false;
        }
    }
}
