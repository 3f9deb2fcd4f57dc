using System;

namespace Common
{
    /// <summary>
    /// A one-shot timer: once started, timerExpired is raised a single time after the interval,
    /// unless the timer is stopped or restarted first.
    /// </summary>
    public class Timer
    {
        private readonly TimeSpan interval;
        private readonly System.Threading.Timer timer;

        private volatile bool running;

        public event EventHandler timerExpired;

        public Timer(TimeSpan interval)
        {
            this.interval = interval;
            timer = new System.Threading.Timer(_ =>
            {
                running = false;
                timerExpired?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// True from the start until the timer expires or is stopped.
        /// </summary>
        public bool TimerRunning => running;

        public void StartTimer()
        {
            running = true;
            timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
        }

        public void StopTimer()
        {
            running = false;
            timer.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Starts the interval again from now.
        /// </summary>
        public void Restart()
        {
            StartTimer();
        }
    }
}
