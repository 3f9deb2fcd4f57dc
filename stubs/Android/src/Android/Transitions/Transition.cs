// Stand-in for Mono.Android (not served): Android.Transitions.Transition, an animation between two scenes.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Runtime;
using Android.Views;

namespace Android.Transitions
{
    /// <summary>
    /// Keeps its duration, pace and the views it leaves out.
    /// </summary>
    public abstract class Transition : Java.Lang.Object
    {
        private readonly List<View> _excludedChildren = new List<View>();

        protected Transition()
        {
        }

        protected Transition(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public long Duration { get; private set; } = -1;

        public ITimeInterpolator Interpolator { get; private set; }

        public virtual Transition SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public virtual Transition SetInterpolator(ITimeInterpolator interpolator)
        {
            Interpolator = interpolator;
            return this;
        }

        public virtual Transition ExcludeChildren(View target, bool exclude)
        {
            _excludedChildren.Remove(target);
            if (exclude)
            {
                _excludedChildren.Add(target);
            }

            return this;
        }

        public virtual Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues, TransitionValues endValues) => null;
    }
}
