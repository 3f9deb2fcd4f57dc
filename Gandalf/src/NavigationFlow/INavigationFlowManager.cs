/*
 * Declares the step count and nullable current step of a flow, with a change event.
 */
using System;

namespace Gandalf.NavigationFlow
{
    public interface INavigationFlowManager
    {
        int NumberOfSteps { get; set; }
        int? CurrentStep { get; set; }

        event EventHandler<CurrentStepEventArgs> CurrentStepChanged;
    }
}
