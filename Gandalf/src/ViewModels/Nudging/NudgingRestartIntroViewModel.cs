/*
 * Restart-flow counterpart of NudgingIntroViewModel: an empty AbstractNudgingIntroViewModel
 * subclass that NudgingRestartViewModel opens when its restart-intro setting is true.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Managers;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Gandalf.Nudging;
using Persistence;

namespace Gandalf.ViewModels.Nudging
{
	public class NudgingRestartIntroViewModel : AbstractNudgingIntroViewModel
	{
		public NudgingRestartIntroViewModel ()
		{
			
		}

	}
}
