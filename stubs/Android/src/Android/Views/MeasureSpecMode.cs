// Stand-in for Mono.Android (not served): Android.Views.MeasureSpecMode, what a measure spec asks of a view.
namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }
}
