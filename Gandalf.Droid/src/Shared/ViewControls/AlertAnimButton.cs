/*
 * Stacks three full-size, centred image layers, with the outer ring at the bottom, the middle ring
 * above it and the inner dot on top. The two rings fade with alpha animators that reverse and
 * repeat without end. The middle ring pulses half a fade behind the outer one. Whether the marker
 * blinks is tracked only through the animator fields: StartBlinking fills them, and StopBlinking
 * clears them and restores full opacity. Visibility changes of the view itself start and stop the
 * blinking, and a tap stops it while _stopable is true.
 */
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// The blinking alert marker: the inner alert dot with a middle and outer ring that fade in
    /// and out while it shows. A tap stops the blinking unless it was made not stopable.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/AlertAnimButton")]
    public class AlertAnimButton : FrameLayout
    {
        /// <summary>
        /// Milliseconds for one fade; with the reversing repeat, a full fade-out and fade-in takes
        /// 1200 ms.
        /// </summary>
        private const long BlinkDuration = 600;

        private ImageView _outer;
        private ImageView _middle;
        private ObjectAnimator _outerBlink;
        private ObjectAnimator _middleBlink;
        private bool _stopable = true;

        public AlertAnimButton(Context context) : base(context)
        {
            Initialize();
        }

        public AlertAnimButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            Clickable = true;
            // Added first, so it is drawn beneath the other layers; the inner dot is added last,
            // is drawn on top and is never animated.
            _outer = AddLayer(Resource.Drawable.alert_anim_outer);
            _middle = AddLayer(Resource.Drawable.alert_anim_middle);
            AddLayer(Resource.Drawable.alert_anim_inner);
            Click += (sender, e) =>
            {
                if (_stopable)
                {
                    StopBlinking();
                }
            };
        }

        private ImageView AddLayer(int drawableId)
        {
            var image = new ImageView(Context);
            image.SetImageResource(drawableId);
            image.SetScaleType(ImageView.ScaleType.CenterInside);
            AddView(image, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, GravityFlags.Center));
            return image;
        }

        /// <summary>
        /// Whether a tap stops the blinking.
        /// </summary>
        public void Stopable(bool stopable)
        {
            _stopable = stopable;
        }

        public bool IsBlinking => _outerBlink != null;

        public void StartBlinking()
        {
            // Keeps a second call from starting another pair of animators over the running ones.
            if (IsBlinking)
            {
                return;
            }

            _outerBlink = Blink(_outer, 0);
            // A 300 ms start delay puts the middle ring half a fade behind the outer one.
            _middleBlink = Blink(_middle, BlinkDuration / 2);
        }

        public void StopBlinking()
        {
            _outerBlink?.Cancel();
            _middleBlink?.Cancel();
            _outerBlink = null;
            _middleBlink = null;
            // Cancel leaves the alpha where the animation stopped, so both rings are reset to
            // fully opaque.
            _outer.Alpha = 1f;
            _middle.Alpha = 1f;
        }

        private static ObjectAnimator Blink(View view, long delay)
        {
            var animator = ObjectAnimator.OfFloat(view, "alpha", 1f, 0f);
            animator.SetDuration(BlinkDuration);
            animator.StartDelay = delay;
            animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            animator.RepeatCount = ValueAnimator.Infinite;
            animator.Start();
            return animator;
        }

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            // Visibility changes reported for other views are ignored here; only the view's own
            // state drives the blinking.
            if (changedView != this)
            {
                return;
            }

            // It blinks whenever it is made visible and rests while hidden.
            if (visibility == ViewStates.Visible)
            {
                StartBlinking();
            }
            else
            {
                StopBlinking();
            }
        }
    }
}
