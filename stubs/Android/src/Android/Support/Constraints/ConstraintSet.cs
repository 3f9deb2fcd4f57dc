// Stand-in for the Android support library (not served): Android.Support.Constraints.ConstraintSet, constraints to apply to a constraint layout.

namespace Android.Support.Constraints
{
    public class ConstraintSet : Java.Lang.Object
    {
    }
}
