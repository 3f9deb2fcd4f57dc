// Stand-in for Mono.Android (not served): Android.Animation.Animator, something that runs for a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Animation
{
    /// <summary>
    /// Tells its listeners and event handlers when it starts, repeats, ends or is cancelled.
    /// </summary>
    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> _listeners = new List<IAnimatorListener>();

        public event EventHandler AnimationStart;

        public event EventHandler AnimationEnd;

        public event EventHandler AnimationCancel;

        public event EventHandler AnimationRepeat;

        public interface IAnimatorListener
        {
            void OnAnimationStart(Animator animation);

            void OnAnimationEnd(Animator animation);

            void OnAnimationCancel(Animator animation);

            void OnAnimationRepeat(Animator animation);
        }

        /// <summary>
        /// Every animator starts with a 300 ms duration here and takes any value, negative too; in
        /// Android that 300 ms default is ValueAnimator's, an AnimatorSet reports -1 until a
        /// duration is set, and a negative duration throws IllegalArgumentException.
        /// </summary>
        public virtual long Duration { get; set; } = 300;

        public virtual long StartDelay { get; set; }

        public virtual ITimeInterpolator Interpolator { get; set; }

        public abstract bool IsRunning { get; }

        public virtual bool IsStarted => IsRunning;

        public virtual Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void SetInterpolator(ITimeInterpolator value) => Interpolator = value;

        public void AddListener(IAnimatorListener listener) => _listeners.Add(listener);

        public void RemoveListener(IAnimatorListener listener) => _listeners.Remove(listener);

        public void RemoveAllListeners() => _listeners.Clear();

        public abstract void Start();

        public abstract void Cancel();

        public abstract void End();

        internal void NotifyStart()
        {
            _listeners.ToList().ForEach(l => l.OnAnimationStart(this));
            AnimationStart?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifyEnd()
        {
            _listeners.ToList().ForEach(l => l.OnAnimationEnd(this));
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifyCancel()
        {
            _listeners.ToList().ForEach(l => l.OnAnimationCancel(this));
            AnimationCancel?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifyRepeat()
        {
            _listeners.ToList().ForEach(l => l.OnAnimationRepeat(this));
            AnimationRepeat?.Invoke(this, EventArgs.Empty);
        }
    }
}
