// Stand-in for Mono.Android (not served): Java.Util.Locale, a language and region.
using System.Globalization;

namespace Java.Util
{
    /// <summary>
    /// The default locale is the host's current culture.
    /// </summary>
    public sealed class Locale : Lang.Object
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country => _culture.Name.Contains("-") ? _culture.Name.Substring(_culture.Name.IndexOf('-') + 1) : string.Empty;
    }
}
