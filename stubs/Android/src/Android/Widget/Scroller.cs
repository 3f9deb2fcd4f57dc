// Stand-in for Mono.Android (not served): Android.Widget.Scroller, works out scroll positions over time.
using System;
using System.Diagnostics;
using Android.Content;

namespace Android.Widget
{
    /// <summary>
    /// A scroll from a start to an end position over a duration, moving evenly.
    /// </summary>
    public class Scroller : Java.Lang.Object
    {
        private const int DefaultDuration = 250;

        private readonly Stopwatch _clock = new Stopwatch();
        private int _startX;
        private int _startY;
        private int _dx;
        private int _dy;
        private int _duration;

        public Scroller(Context context)
        {
        }

        public bool IsFinished { get; private set; } = true;

        public int CurrX => _startX + (int)(_dx * Fraction);

        public int CurrY => _startY + (int)(_dy * Fraction);

        public int FinalX => _startX + _dx;

        public int FinalY => _startY + _dy;

        private float Fraction => _duration <= 0 ? 1f : Math.Min(1f, (float)_clock.ElapsedMilliseconds / _duration);

        public virtual void StartScroll(int startX, int startY, int dx, int dy) => StartScroll(startX, startY, dx, dy, DefaultDuration);

        public virtual void StartScroll(int startX, int startY, int dx, int dy, int duration)
        {
            _startX = startX;
            _startY = startY;
            _dx = dx;
            _dy = dy;
            _duration = duration;
            IsFinished = false;
            _clock.Restart();
        }

        /// <summary>
        /// Tells whether the scroll is still going; once the time is up it is finished.
        /// </summary>
        public bool ComputeScrollOffset()
        {
            if (IsFinished)
            {
                return false;
            }

            IsFinished = Fraction >= 1f;
            return true;
        }

        public void AbortAnimation()
        {
            _duration = 0;
            IsFinished = true;
        }
    }
}
