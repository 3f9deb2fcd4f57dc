/*
 * Concrete nudging dialog that registers its arguments and navigates to itself in one call.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Managers;
using System.Linq;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Common;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using Gandalf.Nudging;

namespace Gandalf.ViewModels.Nudging
{
    public class NudgingDialogViewModel : NudgingDialogBaseViewModel
	{
        public static void ShowNudgingDialog(NudgeInformation nudgeMessage, IEnumerable<NudgingDialogButtonViewModel> buttons, List<NudgeRectangle> nudgingRectangles)
        {
            // The inner call registers the buttons and returns a Guid; the outer call navigates
            // with it. A null nudgingRectangles list throws on ToArray before anything is
            // registered.
            ShowDialog(ShowDialog(nudgeMessage, buttons, nudgingRectangles.ToArray()));
        }

        /// <summary>
        /// Hides the base static ShowDialog(Guid); argumentsId matches Init's parameter name, which
        /// is how the Guid reaches Init.
        /// </summary>
        public new static void ShowDialog(Guid id)
		{
            NavigationHelper.ShowViewModel<NudgingDialogViewModel>(new { argumentsId = id });
        }
    }
}
