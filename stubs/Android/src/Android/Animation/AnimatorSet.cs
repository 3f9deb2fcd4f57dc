// Stand-in for Mono.Android (not served): Android.Animation.AnimatorSet, animators run together.
using System.Collections.Generic;
using System.Linq;

namespace Android.Animation
{
    /// <summary>
    /// Starts its animators together and ends when the last of them has ended.
    /// </summary>
    public sealed class AnimatorSet : Animator
    {
        private readonly List<Animator> _animators = new List<Animator>();
        private int _running;

        public override bool IsRunning => _running > 0;

        public Builder Play(Animator anim)
        {
            Add(anim);
            return new Builder(this);
        }

        public void PlayTogether(params Animator[] items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public override Animator SetDuration(long duration)
        {
            Duration = duration;
            _animators.ForEach(a => a.Duration = duration);
            return this;
        }

        public override void Start()
        {
            if (_animators.Count == 0)
            {
                NotifyStart();
                NotifyEnd();
                return;
            }

            _running = _animators.Count;
            NotifyStart();
            foreach (var animator in _animators.ToList())
            {
                if (Interpolator != null)
                {
                    animator.Interpolator = Interpolator;
                }

                animator.Start();
            }
        }

        /// <summary>
        /// Only the children are cancelled, so the set's own cancel listeners never hear of it, and
        /// the set ends when the children's end events bring the count to zero; Android's
        /// AnimatorSet tells its own listeners of the cancel.
        /// </summary>
        public override void Cancel() => _animators.ToList().ForEach(a => a.Cancel());

        public override void End() => _animators.ToList().ForEach(a => a.End());

        private void Add(Animator animator)
        {
            _animators.Add(animator);
            animator.AnimationEnd += (s, e) =>
            {
                if (_running > 0 && --_running == 0)
                {
                    NotifyEnd();
                }
            };
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly AnimatorSet _set;

            internal Builder(AnimatorSet set)
            {
                _set = set;
            }

            public Builder With(Animator anim)
            {
                _set.Add(anim);
                return this;
            }
        }
    }
}
