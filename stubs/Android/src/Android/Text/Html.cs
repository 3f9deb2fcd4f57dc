// Stand-in for Mono.Android (not served): Android.Text.Html, text from HTML.
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public static class Html
    {
        /// <summary>
        /// The text of the HTML: tags dropped, entities decoded (the spans of the markup are not kept).
        /// </summary>
        public static ISpanned FromHtml(string source) => new Spanned(WebUtility.HtmlDecode(Regex.Replace(source ?? string.Empty, "<[^>]*>", string.Empty)));

        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;

            public Spanned(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }
    }
}
