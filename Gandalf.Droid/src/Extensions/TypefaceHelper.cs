using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Graphics;
using MvvmCross.Binding;

namespace Gandalf.Droid.Extensions
{
    public static class TypefaceHelper
    {
        const string FontFolderName = "fonts";
        const string FontExtension = "otf";
        const string RegularFontEndName = "-Regular";

        private static Dictionary<string, Typeface> fontCache = new Dictionary<string, Typeface>();

        /// <summary>
        /// Resolves a font name to a Typeface and falls back to Typeface.Default on blank names,
        /// Arial or any failure.
        /// </summary>
        public static Typeface GetTypeface(this FontStyle fontstyle)
        {
            return GetTypefaceFromString(fontstyle.FullName);
        }

        public static Typeface GetTypefaceFromString(this string fontName)
        {
            try
            {
                //check if null, whitespace or empty, if it is then just return the default font for the platform
                if (string.IsNullOrWhiteSpace(fontName))
                {
                    MvxBindingTrace.Warning($"{nameof(TypefaceHelper)}.{MethodInfo.GetCurrentMethod().Name}: Couldn't set fontname string to typeface! Fontname string is null, empty or whitespaces - Returning default typeface.");
                    return Typeface.Default;
                }

                if (fontName.ToLower().Contains("arial"))
                {
                    return Typeface.Default;
                }

                // A name without a dash gets "-Regular", so "Foo" loads fonts/Foo-Regular.otf.
                var fontNameToBeDeserialized = fontName.Contains("-") ? fontName : fontName + RegularFontEndName;

                //if the font name contains "Roboto" we know that the font is one of the ones that is loaded on the Android platform
                if (fontName.ToLower().Contains("roboto"))
                {
                    //replace the name with a string so that it can be load it.
                    return Typeface.Create(fontNameToBeDeserialized.Replace("Roboto", "sans-serif").Replace(RegularFontEndName, "").ToLowerInvariant(), TypefaceStyle.Normal);
                }

                var path = FontFolderName + "/" + fontNameToBeDeserialized + "." + FontExtension;

                // Loaded asset typefaces are cached by path so each font file is read only once;
                // the cache is not locked and assumes UI-thread use.
                if (fontCache.ContainsKey(path))
                {
                    return fontCache[path];
                }

                // The cheapest way of loading the font
                Typeface returnedTypeFace = Typeface.CreateFromAsset(Application.Context.Assets, path);
                fontCache.Add(path, returnedTypeFace);

                return returnedTypeFace;
            }
            catch (System.Exception e)
            {
                MvxBindingTrace.Warning($"{nameof(TypefaceHelper)}.{MethodInfo.GetCurrentMethod().Name}: Something went wrong! Ex: {e}");
                return Typeface.Default;
            }
        }
    }
}
