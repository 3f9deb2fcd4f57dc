/*
 * Two footer buttons are added once in the constructor, cancel and then accept-and-continue.
 * CreateItems returns a fixed list of elements that is built without loading anything, and
 * LeaveView returns a constant screen name.
 */
using Common;
using Gandalf;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core;
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.CrashReporter;
using MvvmCross.Platform;
using Model;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;

namespace Gandalf.ROS.RFU
{
	/// <summary>
	/// Instructions the user must accept before the readiness checks; the continue button leads to
	/// RfuPreflightViewModel.
	/// </summary>
	[NavigationFlow(IsStartPage = true)]
	public class RfuChecklistViewModel : AbstractRfuPageViewModel
	{

	

		public RfuChecklistViewModel()
		{
            this.Footer.AddButton(this.CreateCancelButton());
            ToolbarButtonViewModel continueButton = this.CreateContinueButton<RfuPreflightViewModel>(text: new StringsIds("RFUInstructionButtonAcceptAndContinue"));
            this.Footer.AddButton(continueButton);
		}

		
		protected override string LeaveView()
		{
			// This is a fixed name, unlike the preflight page, which appends the ready check
			// reason to its name.
			return "InstallingRFUAcceptScreen";
		}

        protected override Task<PageElementViewModel[]> CreateItems()
		{
			// The items never change, so the array goes into an already completed task. The two
			// dividers use the page background color, with heights 20 and 10, to space the title
			// from each instruction item.
			return Task.FromResult(new PageElementViewModel[] 
			{
                MessagePageElementViewModel.CreateHeaderWithText(new StringsIds()),
				MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("RemoteOptimizationRFXInstallationInstructionsTitlePleaseBeAware")),
				new DividerPageElementViewModel() {BackgroundColor = SharedThemeManager.LightTheme.Background, IndentationLevel = -1, Height = 20},
                ListItemPageElementViewModel.CreateDefaultWithText(new StringsIds("RFUInstructionBeforeChecklist3")),
                new DividerPageElementViewModel() {BackgroundColor = SharedThemeManager.LightTheme.Background, IndentationLevel = -1, Height = 10},
                ListItemPageElementViewModel.CreateDefaultWithText(new StringsIds("RFUInstructionsBeforeIfFailed"))
            });
		}
	}
}
