// Stand-in for Mono.Android (not served): Android.Util.DisplayMetrics, the screen's size and density.
namespace Android.Util
{
    /// <summary>
    /// The host plays a 1080 x 1920 phone screen at 480 dpi (density 3).
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;

        public float Density { get; set; } = 3f;

        public float ScaledDensity { get; set; } = 3f;

        public int DensityDpi { get; set; } = 480;

        public float Xdpi { get; set; } = 480f;

        public float Ydpi { get; set; } = 480f;
    }
}
