// Stand-in for Mono.Android (not served): Android.Views.Animations.RepeatMode, how a repeated view animation runs again.
namespace Android.Views.Animations
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }
}
