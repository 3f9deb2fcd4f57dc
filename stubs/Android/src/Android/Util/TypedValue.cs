// Stand-in for Mono.Android (not served): Android.Util.TypedValue, turns a dimension into pixels.
namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public float Float { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi / 25.4f;
                // An unknown unit gives the value back here; Android's ApplyDimension gives 0.
                default:
                    return value;
            }
        }
    }
}
