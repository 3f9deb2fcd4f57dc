// Stand-in for Mono.Android (not served): Android.Views.Display, the screen.
using Android.App;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// The host's one screen, with the app's display metrics; no system bars take room from it.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics) => Copy(Application.Context.Resources.DisplayMetrics, outMetrics);

        public void GetRealMetrics(DisplayMetrics outMetrics) => GetMetrics(outMetrics);

        private static void Copy(DisplayMetrics from, DisplayMetrics to)
        {
            to.WidthPixels = from.WidthPixels;
            to.HeightPixels = from.HeightPixels;
            to.Density = from.Density;
            to.ScaledDensity = from.ScaledDensity;
            to.DensityDpi = from.DensityDpi;
            to.Xdpi = from.Xdpi;
            to.Ydpi = from.Ydpi;
        }
    }
}
