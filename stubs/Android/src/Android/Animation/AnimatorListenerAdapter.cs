// Stand-in for Mono.Android (not served): Android.Animation.AnimatorListenerAdapter, a listener that ignores what it is not told to hear.
namespace Android.Animation
{
    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationStart(Animator animation)
        {
        }

        public virtual void OnAnimationEnd(Animator animation)
        {
        }

        public virtual void OnAnimationCancel(Animator animation)
        {
        }

        public virtual void OnAnimationRepeat(Animator animation)
        {
        }
    }
}
