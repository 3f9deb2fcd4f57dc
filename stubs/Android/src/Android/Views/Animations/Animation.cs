// Stand-in for Mono.Android (not served): Android.Views.Animations.Animation, a view animation.
using System;
using Android.OS;

namespace Android.Views.Animations
{
    /// <summary>
    /// Started on a view, it runs for its duration (and its repeats) on the main thread and then
    /// ends; the host draws no frame of it.
    /// </summary>
    public abstract class Animation : Java.Lang.Object
    {
        private int _generation;

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public long Duration { get; set; }

        public long StartOffset { get; set; }

        /// <summary>
        /// FillAfter is kept but has no effect here, unlike Android, where the view keeps the
        /// animation's last transformation after it ends.
        /// </summary>
        public bool FillAfter { get; set; }

        public int RepeatCount { get; set; }

        /// <summary>
        /// RepeatMode and Interpolator are only stored in this stub, so repeats always restart and
        /// nothing is paced; on Android, Reverse plays every other repeat backwards and the
        /// interpolator shapes each pass.
        /// </summary>
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;

        public IInterpolator Interpolator { get; set; }

        public bool HasStarted { get; private set; }

        public bool HasEnded { get; private set; }

        internal void Run()
        {
            var generation = ++_generation;
            HasStarted = true;
            HasEnded = false;
            var handler = new Handler(Looper.MainLooper);
            handler.PostDelayed(() =>
            {
                if (generation != _generation)
                {
                    return;
                }

                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                RunOnce(handler, generation, 0);
            }, StartOffset);
        }

        internal void Stop()
        {
            if (HasStarted && !HasEnded)
            {
                _generation++;
                Finish();
            }
        }

        private void RunOnce(Handler handler, int generation, int run)
        {
            handler.PostDelayed(() =>
            {
                if (generation != _generation)
                {
                    return;
                }

                if (RepeatCount == -1 || run < RepeatCount)
                {
                    AnimationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this));
                    RunOnce(handler, generation, run + 1);
                }
                else
                {
                    Finish();
                }
            }, Duration);
        }

        private void Finish()
        {
            HasEnded = true;
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }
    }
}
