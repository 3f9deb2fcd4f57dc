// Stand-in for Mono.Android (not served): Android.Views.ViewPropertyAnimator, moves a view's properties to the values given.
using System;
using System.Collections.Generic;
using Android.Animation;

namespace Android.Views
{
    /// <summary>
    /// Collects the end values, then on Start runs a value animator that moves each property from
    /// where it is to its end value. Values given and not started start on the main thread's next
    /// turn, as on Android.
    /// </summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private readonly List<(Func<float> Get, Action<float> Set, Func<float, float> End)> _properties = new List<(Func<float>, Action<float>, Func<float, float>)>();
        private long _duration = 300;
        private long _startDelay;
        private ITimeInterpolator _interpolator;
        private Java.Lang.IRunnable _endAction;
        private Animator.IAnimatorListener _listener;
        private ValueAnimator _running;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator Alpha(float value) => Property(() => _view.Alpha, v => _view.Alpha = v, _ => value);

        public ViewPropertyAnimator ScaleX(float value) => Property(() => _view.ScaleX, v => _view.ScaleX = v, _ => value);

        public ViewPropertyAnimator ScaleY(float value) => Property(() => _view.ScaleY, v => _view.ScaleY = v, _ => value);

        public ViewPropertyAnimator TranslationX(float value) => Property(() => _view.TranslationX, v => _view.TranslationX = v, _ => value);

        public ViewPropertyAnimator TranslationXBy(float value) => Property(() => _view.TranslationX, v => _view.TranslationX = v, start => start + value);

        public ViewPropertyAnimator TranslationY(float value) => Property(() => _view.TranslationY, v => _view.TranslationY = v, _ => value);

        public ViewPropertyAnimator X(float value) => Property(() => _view.X, v => _view.X = v, _ => value);

        public ViewPropertyAnimator Rotation(float value) => Property(() => _view.Rotation, v => _view.Rotation = v, _ => value);

        public ViewPropertyAnimator SetDuration(long duration)
        {
            _duration = duration;
            return this;
        }

        public ViewPropertyAnimator SetStartDelay(long startDelay)
        {
            _startDelay = startDelay;
            return this;
        }

        public ViewPropertyAnimator SetInterpolator(ITimeInterpolator interpolator)
        {
            _interpolator = interpolator;
            return this;
        }

        public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener)
        {
            _listener = listener;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            _endAction = runnable;
            return this;
        }

        /// <summary>
        /// Cancels only the last started animation; values given since then still start on the next
        /// turn, whereas Android's cancel also drops the pending ones.
        /// </summary>
        public void Cancel() => _running?.Cancel();

        public void Start()
        {
            // Cancels the whole previous animation, so its other properties stop where they are;
            // Android cancels only running animations of the same properties and lets the rest go
            // on.
            _running?.Cancel();
            var properties = _properties.ToArray();
            _properties.Clear();
            var starts = Array.ConvertAll(properties, p => p.Get());
            var animator = ValueAnimator.OfFloat(0f, 1f);
            animator.Duration = _duration;
            animator.StartDelay = _startDelay;
            animator.Interpolator = _interpolator;
            animator.Update += (s, e) =>
            {
                for (var i = 0; i < properties.Length; i++)
                {
                    properties[i].Set(starts[i] + (properties[i].End(starts[i]) - starts[i]) * e.Animation.AnimatedFraction);
                }
            };
            if (_listener != null)
            {
                animator.AddListener(_listener);
            }

            var endAction = _endAction;
            _endAction = null;
            var cancelled = false;
            animator.AnimationCancel += (s, e) => cancelled = true;
            animator.AnimationEnd += (s, e) =>
            {
                if (!cancelled)
                {
                    endAction?.Run();
                }
            };
            _running = animator;
            animator.Start();
        }

        private ViewPropertyAnimator Property(Func<float> get, Action<float> set, Func<float, float> end)
        {
            if (_properties.Count == 0)
            {
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    if (_properties.Count > 0)
                    {
                        Start();
                    }
                });
            }

            _properties.Add((get, set, end));
            return this;
        }
    }
}
