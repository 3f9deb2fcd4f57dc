// Stand-in for Mono.Android (not served): Android.Widget.Orientation, row or column.
namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
