/*
 * Counts down a duration in fixed steps, calling back after each interval with the time elapsed so
 * far and whether the countdown finished. A generation counter lets Start restart cleanly: the
 * async loop keeps the generation it began with and exits once that differs. Stop only sets flags,
 * which the loop sees after its current delay.
 */
using System;
using System.Threading.Tasks;

namespace Gandalf.Services
{
    public class CountDownTimer
    {
        private readonly TimeSpan duration;
        private readonly TimeSpan interval;
        private readonly Action<TimeSpan, bool> elapseAction;

        private TimeSpan elapseCount;
        private bool completed;
        private int generation;

        public CountDownTimer(TimeSpan duration, TimeSpan interval, Action<TimeSpan, bool> elapseAction)
        {
            this.duration = duration;
            this.elapseAction = elapseAction;
            this.interval = interval;
        }

        /// <summary>
        /// Calling Start again while a run is active ends the earlier loop and begins a new run.
        /// </summary>
        public void Start()
        {
            this.generation++;
            this.completed = false;
            this.elapseCount = this.duration;
            this.StartCounter();
        }

        public void Stop()
        {
            this.elapseCount = TimeSpan.MinValue;
            this.completed = true;
        }

        private async void StartCounter()
        {
            var run = this.generation;
            while (!this.completed && run == this.generation)
            {
                await Task.Delay(this.interval);
                if (run != this.generation)
                {
                    break;
                }

                this.OnTimerElapsed();
            }
        }

        private void OnTimerElapsed()
        {
            if (this.completed)
            {
                return;
            }

            this.elapseCount -= this.interval;
            // For example, with duration 3 s and interval 1 s, remaining goes 2, 1, 0, reporting
            // 1, 2, 3 s, and completed is true on the third tick. With a duration of 2.5 s the
            // third tick reports 3 s.
            this.completed = this.elapseCount.TotalSeconds <= 0;
            var timeElapsed = duration - this.elapseCount;
            this.elapseAction.Invoke(timeElapsed, completed);

            if (this.completed)
            {
                this.Stop();
            }
        }
    }

}
