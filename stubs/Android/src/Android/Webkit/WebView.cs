// Stand-in for Mono.Android (not served): Android.Webkit.WebView, a view that shows web pages.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;

namespace Android.Webkit
{
    /// <summary>
    /// Keeps the page it is given. It renders no HTML: the page's height is that of its text, in
    /// the default 16 px font, laid out in the view's width.
    /// </summary>
    public class WebView : Android.Widget.AbsoluteLayout
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Data { get; private set; }

        public string BaseUrl { get; private set; }

        public WebViewClient WebViewClient { get; private set; }

        /// <summary>
        /// The page's height in CSS pixels; 0 before there is a page and a width to lay it out in.
        /// </summary>
        public int ContentHeight
        {
            get
            {
                var width = (int)(Width / Resources.DisplayMetrics.Density);
                if (Data == null || width <= 0)
                {
                    return 0;
                }

                var text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Data, "<(style|script)[^>]*>.*?</\\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", string.Empty)).Trim();
                return text.Length == 0 ? 0 : new StaticLayout(text, new TextPaint { TextSize = 16f }, width, Text.Layout.Alignment.AlignNormal, 1f, 0f, false).Height;
            }
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            BaseUrl = baseUrl;
            Data = data;
            RequestLayout();
        }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
    }
}
