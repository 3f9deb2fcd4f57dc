// Stand-in for Mono.Android (not served): Android.Animation.ValueAnimatorRepeatMode, how a repeated animation runs again.
namespace Android.Animation
{
    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }
}
