// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.ClipDrawableOrientation, which way a clip drawable clips.
namespace Android.Graphics.Drawables
{
    public enum ClipDrawableOrientation
    {
        Horizontal = 1,
        Vertical = 2,
    }
}
