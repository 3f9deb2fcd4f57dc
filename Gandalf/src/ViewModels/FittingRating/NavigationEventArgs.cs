/*
 * Carries the view model type of the next page to show to ChoiceSelected handlers.
 */
using System;

namespace Gandalf.ViewModels.FittingRating
{
    public class NavigationEventArgs : EventArgs
    {
        public Type NextPage { get; set; }
    }
}
