/*
 * Concrete subclass of AbstractNudgingIntroViewModel that adds nothing; all of the page's
 * behaviour comes from that base class.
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
	public class NudgingIntroViewModel : AbstractNudgingIntroViewModel
	{
		public NudgingIntroViewModel()
		{

		}
	}
}
