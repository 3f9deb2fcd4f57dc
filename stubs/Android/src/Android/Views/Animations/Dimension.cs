// Stand-in for Mono.Android (not served): Android.Views.Animations.Dimension, what a view animation's values are relative to.
namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }
}
