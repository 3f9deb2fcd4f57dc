// Stand-in for Mono.Android (not served): Android.Net.Uri, an address kept as its text.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string Scheme => _text.Contains(":") ? _text.Substring(0, _text.IndexOf(':')) : null;

        /// <summary>
        /// The user part before '@' of a hierarchical address (scheme://user@host); an opaque
        /// address (sip:name) has none.
        /// </summary>
        public string UserInfo
        {
            get
            {
                var rest = Scheme == null ? _text : _text.Substring(Scheme.Length + 1);
                if (!rest.StartsWith("//"))
                {
                    return null;
                }

                var authority = rest.Substring(2).Split('/', '?', '#')[0];
                var at = authority.IndexOf('@');
                return at >= 0 ? System.Uri.UnescapeDataString(authority.Substring(0, at)) : null;
            }
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : string.Empty));

        public override string ToString() => _text;
    }
}
