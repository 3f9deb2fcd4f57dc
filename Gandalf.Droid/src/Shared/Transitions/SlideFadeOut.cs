/*
 * Slide transition that also fades the view: each appear or disappear animator from Slide is
 * played together with an alpha animation in one AnimatorSet.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Gandalf.Droid.Shared.Transitions
{
   public class SlideFadeOut : Slide
    {
        /// <summary>
        /// The constructors cover creation in code with a slide edge, inflation from XML
        /// attributes, and the handle constructor the Xamarin runtime uses to wrap an existing Java
        /// object.
        /// </summary>
        public SlideFadeOut([GeneratedEnum] GravityFlags slideEdge) : base(slideEdge)
        {
        }
        public SlideFadeOut(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        protected SlideFadeOut(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        public override Animator OnAppear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues)
        {
            var appearSlideAnimator = base.OnAppear(sceneRoot, view, startValues, endValues);
            // Alpha goes from 0 to 1 while the view slides in; OnDisappear runs the reverse, from
            // 1 to 0.
            var fadeAnimator = ObjectAnimator.OfFloat(view, "Alpha", 0f, 1f);
            return AnimatorSet(appearSlideAnimator, fadeAnimator);
        }
        public override Animator OnDisappear(ViewGroup sceneRoot, View view, TransitionValues startValues, TransitionValues endValues)
        {
            var disAppearScaleAnimator = base.OnDisappear(sceneRoot, view, startValues, endValues);
            var disAppearFadeAnimator = ObjectAnimator.OfFloat(view, "Alpha", 1f, 0f);
            return AnimatorSet(disAppearScaleAnimator, disAppearFadeAnimator);
        }
        private AnimatorSet AnimatorSet(Animator slideAnimator, Animator fadeAnimator)
        {
            var animatorSet = new AnimatorSet();
            // With starts both animators at the same moment, so sliding and fading overlap.
            animatorSet.Play(slideAnimator).With(fadeAnimator);
            return animatorSet;
        }
    }
}
