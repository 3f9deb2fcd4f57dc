// Stand-in for the Android support library (not served): Android.Support.Transitions Transition, AutoTransition and TransitionManager.
using Android.Animation;
using Android.Views;

namespace Android.Support.Transitions
{
    public abstract class Transition : Java.Lang.Object
    {
        public long Duration { get; private set; } = -1;

        public ITimeInterpolator Interpolator { get; private set; }

        public Transition SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public Transition SetInterpolator(ITimeInterpolator interpolator)
        {
            Interpolator = interpolator;
            return this;
        }
    }

    /// <summary>
    /// Fades out what goes, moves what stays, fades in what comes.
    /// </summary>
    public class AutoTransition : Transition
    {
    }

    /// <summary>
    /// The host draws no frames, so a scene change takes effect at once, without the transition's
    /// animation.
    /// </summary>
    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot)
        {
        }

        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition)
        {
        }
    }
}
