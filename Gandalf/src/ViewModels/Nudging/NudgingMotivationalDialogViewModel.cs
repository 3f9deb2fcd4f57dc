using System;
using System.Collections.Generic;
using Gandalf.Helpers;
using Gandalf.Nudging;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Nudging
{
    /// <summary>
    /// Dialog that shows a motivational nudge with no associated tip type.
    /// </summary>
    public class NudgingMotivationalDialogViewModel : NudgingDialogBaseViewModel
    {
        public static void ShowMotivationalDialog(NudgeInformation nudgeMessage, IEnumerable<NudgingDialogButtonViewModel> buttons)
        {
            // The base ShowDialog call yields the Guid that the local overload passes on as the
            // navigation parameter.
            ShowDialog(NudgingDialogBaseViewModel.ShowDialog(nudgeMessage, buttons, null, TipType.NoTip));
        }

        public static void ShowDialog(Guid id)
        {
            // The anonymous object's property name becomes the navigation parameter key, so it
            // must match the parameter Init reads (argumentsId).
            NavigationHelper.ShowViewModel<NudgingMotivationalDialogViewModel>(new
            {
                argumentsId = id
            });
        }
    }

}
