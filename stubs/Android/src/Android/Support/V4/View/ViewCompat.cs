// Stand-in for the Android support library (not served): Android.Support.V4.View.ViewCompat, view calls across API levels.
namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public class ViewCompat : Java.Lang.Object
    {
        public static void SetTranslationZ(View view, float z) => view.TranslationZ = z;

        public static void PostInvalidateOnAnimation(View view) => view.PostInvalidate();
    }
}
