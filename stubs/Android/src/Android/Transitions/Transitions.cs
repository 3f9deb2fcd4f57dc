// Stand-in for Mono.Android (not served): Android.Transitions ChangeBounds, Visibility, Slide, Fade, TransitionSet and TransitionManager.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Transitions
{
    /// <summary>
    /// Moves a view from its start bounds to its end bounds.
    /// </summary>
    public class ChangeBounds : Transition
    {
        private const string BoundsKey = "android:changeBounds:bounds";

        public ChangeBounds()
        {
        }

        protected ChangeBounds(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// This stub captures no values itself, so an animator comes back only if the caller put a
        /// Rect under the bounds key in both values.
        /// </summary>
        public override Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues, TransitionValues endValues)
        {
            if (startValues?.View == null || endValues?.View == null
                || !startValues.Values.TryGetValue(BoundsKey, out var start) || !endValues.Values.TryGetValue(BoundsKey, out var end))
            {
                return null;
            }

            var view = endValues.View;
            var from = (Graphics.Rect)start;
            var to = (Graphics.Rect)end;
            var animator = ValueAnimator.OfFloat(0f, 1f);
            animator.Update += (s, e) =>
            {
                var f = e.Animation.AnimatedFraction;
                view.Layout(
                    (int)(from.Left + (to.Left - from.Left) * f),
                    (int)(from.Top + (to.Top - from.Top) * f),
                    (int)(from.Right + (to.Right - from.Right) * f),
                    (int)(from.Bottom + (to.Bottom - from.Bottom) * f));
            };
            return animator;
        }
    }

    /// <summary>
    /// A transition of views that appear or disappear.
    /// </summary>
    public abstract class Visibility : Transition
    {
        protected Visibility()
        {
        }

        protected Visibility(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) => null;

        public virtual Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) => null;
    }

    /// <summary>
    /// Views come in from the edge and go out to it.
    /// </summary>
    public class Slide : Visibility
    {
        private readonly GravityFlags _slideEdge = GravityFlags.Bottom;

        public Slide([GeneratedEnum] GravityFlags slideEdge)
        {
            _slideEdge = slideEdge;
        }

        /// <summary>
        /// The attribute set is ignored here, so the edge stays bottom; Android reads the slide
        /// edge from the attributes.
        /// </summary>
        public Slide(Context context, IAttributeSet attrs)
        {
        }

        protected Slide(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) =>
            Move(view, Offset(sceneRoot), 0f);

        public override Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) =>
            Move(view, 0f, Offset(sceneRoot));

        private bool Horizontal => _slideEdge == GravityFlags.Left || _slideEdge == GravityFlags.Right || _slideEdge == GravityFlags.Start || _slideEdge == GravityFlags.End;

        private float Offset(ViewGroup sceneRoot) =>
            Horizontal
                ? (_slideEdge == GravityFlags.Left || _slideEdge == GravityFlags.Start ? -sceneRoot.Width : sceneRoot.Width)
                : (_slideEdge == GravityFlags.Top ? -sceneRoot.Height : sceneRoot.Height);

        private Animator Move(View view, float from, float to) => ObjectAnimator.OfFloat(view, Horizontal ? "translationX" : "translationY", from, to);
    }

    /// <summary>
    /// Views fade in and out.
    /// </summary>
    public class Fade : Visibility
    {
        public override Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) =>
            ObjectAnimator.OfFloat(view, "alpha", 0f, 1f);

        public override Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues) =>
            ObjectAnimator.OfFloat(view, "alpha", 1f, 0f);
    }

    /// <summary>
    /// Transitions run together.
    /// </summary>
    public class TransitionSet : Transition
    {
        private readonly List<Transition> _transitions = new List<Transition>();

        public int TransitionCount => _transitions.Count;

        /// <summary>
        /// The set only keeps and counts its transitions here; SetDuration and SetInterpolator are
        /// not passed on to them as Android's TransitionSet does.
        /// </summary>
        public TransitionSet AddTransition(Transition transition)
        {
            _transitions.Add(transition);
            return this;
        }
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
