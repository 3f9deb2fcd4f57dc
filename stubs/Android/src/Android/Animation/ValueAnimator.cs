// Stand-in for Mono.Android (not served): Android.Animation.ValueAnimator, a value that moves between given values over time.
using System;
using System.Diagnostics;
using Android.OS;

namespace Android.Animation
{
    /// <summary>
    /// Runs on the main thread, a frame every 16 ms: each frame works out the value for the time
    /// gone and raises Update. With RepeatCount Infinite it runs until cancelled.
    /// </summary>
    public class ValueAnimator : Animator
    {
        public const int Infinite = -1;
        private const long FrameMillis = 16;

        private static readonly ITimeInterpolator DefaultInterpolator = new AccelerateDecelerate();

        private readonly Stopwatch _clock = new Stopwatch();
        private float[] _floatValues;
        private int[] _intValues;
        private bool _running;
        private int _run;
        private int _generation;

        public ValueAnimator()
        {
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public interface IAnimatorUpdateListener
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        public int RepeatCount { get; set; }

        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;

        public float AnimatedFraction { get; private set; }

        /// <summary>
        /// The value of the last frame, as a Java Float or Integer.
        /// </summary>
        public Java.Lang.Object AnimatedValue { get; private set; }

        public override bool IsRunning => _running;

        private event Action<ValueAnimator> UpdateListeners;

        public static ValueAnimator OfFloat(params float[] values)
        {
            var animator = new ValueAnimator();
            animator.SetFloatValues(values);
            return animator;
        }

        public static ValueAnimator OfInt(params int[] values)
        {
            var animator = new ValueAnimator();
            animator.SetIntValues(values);
            return animator;
        }

        public virtual void SetFloatValues(params float[] values)
        {
            _floatValues = values;
            _intValues = null;
        }

        public virtual void SetIntValues(params int[] values)
        {
            _intValues = values;
            _floatValues = null;
        }

        public override Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void AddUpdateListener(IAnimatorUpdateListener listener) => UpdateListeners += listener.OnAnimationUpdate;

        public void RemoveAllUpdateListeners() => UpdateListeners = null;

        public override void Start()
        {
            if (_running)
            {
                Cancel();
            }

            _running = true;
            _run = 0;
            var generation = ++_generation;
            NotifyStart();
            // Frames run on the main looper here, whatever thread calls Start, and are 16 ms
            // apart; Android's ValueAnimator runs them on the calling thread's looper, paced by
            // the display's frames, and throws if that thread has no looper.
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                _clock.Restart();
                Frame(generation);
            }, StartDelay);
        }

        public override void Cancel()
        {
            if (!_running)
            {
                return;
            }

            _generation++;
            _running = false;
            NotifyCancel();
            NotifyEnd();
        }

        /// <summary>
        /// Jumps to the end value and ends.
        /// </summary>
        public override void End()
        {
            if (!_running)
            {
                Start();
            }

            _generation++;
            SetFraction(RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount > 0 && RepeatCount % 2 == 1 ? 0f : 1f);
            Finish();
        }

        private void Frame(int generation)
        {
            if (generation != _generation)
            {
                return;
            }

            var fraction = Duration <= 0 ? 1f : (float)_clock.ElapsedMilliseconds / Duration;
            if (fraction >= 1f)
            {
                if (RepeatCount == Infinite || _run < RepeatCount)
                {
                    _run++;
                    _clock.Restart();
                    NotifyRepeat();
                    // Time past the end of a run is dropped, since the next run starts at fraction
                    // 0; Android carries that extra time into the next run.
                    fraction = 0f;
                }
                else
                {
                    SetFraction(Reversed ? 0f : 1f);
                    Finish();
                    return;
                }
            }

            SetFraction(Reversed ? 1f - fraction : fraction);
            new Handler(Looper.MainLooper).PostDelayed(() => Frame(generation), FrameMillis);
        }

        private bool Reversed => RepeatMode == ValueAnimatorRepeatMode.Reverse && _run % 2 == 1;

        private void Finish()
        {
            _running = false;
            NotifyEnd();
        }

        private void SetFraction(float fraction)
        {
            AnimatedFraction = (Interpolator ?? DefaultInterpolator).GetInterpolation(fraction);
            if (_floatValues != null && _floatValues.Length > 0)
            {
                AnimatedValue = new Java.Lang.Float(Evaluate(_floatValues, AnimatedFraction));
            }
            else if (_intValues != null && _intValues.Length > 0)
            {
                // Integer values are rounded to the nearest whole number here, while Android's
                // integer evaluation truncates toward zero, so 2.6 gives 3 here and 2 in Android.
                AnimatedValue = new Java.Lang.Integer((int)Math.Round(Evaluate(Array.ConvertAll(_intValues, i => (float)i), AnimatedFraction)));
            }

            // An ObjectAnimator sets its target's properties before the update listeners run here;
            // Android's ObjectAnimator sets them after.
            AnimateValue(AnimatedFraction);
            UpdateListeners?.Invoke(this);
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        /// <summary>
        /// Sets what the animator drives for the fraction; a plain value animator drives nothing.
        /// </summary>
        internal virtual void AnimateValue(float fraction)
        {
        }

        /// <summary>
        /// The value between the keyframes for the fraction; one value is the end, from 0.
        /// </summary>
        internal static float Evaluate(float[] values, float fraction)
        {
            if (values.Length == 1)
            {
                return values[0] * fraction;
            }

            var segments = values.Length - 1;
            var position = Math.Clamp(fraction, 0f, 1f) * segments;
            var index = Math.Min((int)position, segments - 1);
            return values[index] + (values[index + 1] - values[index]) * (fraction * segments - index);
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }

        private sealed class AccelerateDecelerate : ITimeInterpolator
        {
            public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
        }
    }
}
