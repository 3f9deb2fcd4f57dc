// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.ShapeType, the shape of a gradient drawable.
namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3,
    }
}
