// Stand-in for Mono.Android (not served): Android.Content.Res.Orientation, how the screen is held.
namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}
