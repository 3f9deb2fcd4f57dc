// Stand-in for Mono.Android (not served): Android.Views.Animations.IInterpolator, the pace of a view animation.
using Android.Animation;

namespace Android.Views.Animations
{
    public interface IInterpolator : ITimeInterpolator
    {
    }
}
