/*
 * Event data carrying a nullable current step that only this assembly can reassign.
 */
using System;

namespace Gandalf.NavigationFlow
{
    public class CurrentStepEventArgs : EventArgs
    {
        public CurrentStepEventArgs(int? currentStep)
        {
            CurrentStep = currentStep;
        }

        public int? CurrentStep { get; internal set; }
    }
}
