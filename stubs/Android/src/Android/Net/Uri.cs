// Stand-in for Mono.Android (not served): Android.Net.Uri, an address kept as its text.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string Scheme => _text.Contains(":") ? _text.Substring(0, _text.IndexOf(':')) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : string.Empty));

        public override string ToString() => _text;
    }
}
