/*
 * Holds hearing-system discovery progress as a fraction and exposes it as a whole percentage, a
 * formatted string and an in-progress flag, each with change notifications. UpdateDiscoverProgress
 * is the only way in from outside, since both setters are private.
 */
using System;
using System.Linq.Expressions;
using Common;

namespace Gandalf.ViewModels.EntryFlow.StateMachine
{
    public class HearingSystemDiscoverProgress : NotifyPropertyChangedBase
    {
        private double discoverProgress;
        private bool discoverInProgress;

        internal HearingSystemDiscoverProgress()
        {
        }

        public bool DiscoverInProgress
        {
            get => this.discoverInProgress;

            private set
            {
                // Notifies on every assignment, even when the value is unchanged.
                this.discoverInProgress = value;
                this.RaisePropertyChanged(() => this.DiscoverInProgress);
            }
        }

        public double DiscoverProgress
        {
            // Floors the fraction times 100 to an integer, so 0.456 reads as 45 and 0.999 as 99,
            // returned as a double.
            get => Convert.ToInt32(Math.Floor(this.discoverProgress * 100));
            
            private set
            {
                this.discoverProgress = value;
                this.RaisePropertyChanged(() => this.DiscoverProgress);
                // The formatted text comes from DiscoverProgress, so it is notified alongside it.
                this.RaisePropertyChanged(() => this.DiscoverProgressFormatted);
            }
        }

        public string DiscoverProgressFormatted => $"{this.DiscoverProgress} %";

        public void UpdateDiscoverProgress(double discoverProgress)
        {
            this.DiscoverProgress = discoverProgress;

            // Discovery counts as in progress only strictly between 0 and 1; exactly 0, exactly 1
            // and values outside that range all clear the flag.
            if ((discoverProgress > 0) && (discoverProgress < 1))
            {
                this.DiscoverInProgress = true;
            }
            else
            {
                this.DiscoverInProgress = false;
            }
        }
    }
}
