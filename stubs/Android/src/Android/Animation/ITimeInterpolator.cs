// Stand-in for Mono.Android (not served): Android.Animation.ITimeInterpolator, the pace of an animation.
namespace Android.Animation
{
    public interface ITimeInterpolator
    {
        /// <summary>
        /// The progress, for the share of the time gone (0 to 1).
        /// </summary>
        float GetInterpolation(float input);
    }
}
