using System;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Gandalf.ViewModels.FittingRating
{
    /// <summary>
    /// The rating flow's shared state; the pages set the rating and submit state, then
    /// GoToNextState raises ChoiceSelected with the next page.
    /// </summary>
    public interface IFittingRatingNavigationManager
    {
        RemoteFineTuningRatingsModel CurrentRating { get; set; }
        SubmitStateEnum SubmitStateEnum { get; set; }
        string Caller { get; set; }
        event EventHandler ChoiceSelected;

        void GoToNextState();
        void ResetState();
    }
}
