/*
 * Page shown when nudging is turned back on, asking whether to continue from where the user left
 * off or to start again. The Continue button leads to NudgingIntroTipsViewModel or
 * NudgingRestartIntroViewModel, depending on a stored bool setting. NavigationWillOccur resets the
 * saved level when the user starts again and records this page as StateData.RootViewModel, which
 * NudgingIntroTipsViewModel later closes. Cancel turns nudging off.
 */
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Managers;
using System.Linq;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Common;
using MvvmCross.Platform;
using Gandalf.Nudging;
using Persistence;
using Gandalf.UI;

namespace Gandalf.ViewModels.Nudging
{
	public class NudgingRestartViewModel : ROSPageViewModel<NudgingStateManager, NudgingState>
	{
		private SelectionManager selectionManager;
		private IPersistenceManager persistenceManager;

		public NudgingRestartViewModel()
		{
			// The single-select manager leaves at most one restart choice selected, which
			// NavigationWillOccur reads with First.
			selectionManager = new SelectionManager(this, true);
			selectionManager.AllowMultiSelect = false;
			Task<IPersistenceManager> task = Singleton.Get<IPersistenceManager>();
			task.Wait();
			persistenceManager = task.Result;

			var commandCancel = new SimplePageButtonCommand(m =>
			{
				if (!NavigationBlocked)
					this.NavigationWillOccur();
			}, m => !NavigationBlocked);

			// A false setting leads to the level picker NudgingIntroTipsViewModel; a true setting
			// leads to NudgingRestartIntroViewModel.
			if (!persistenceManager.GetUserSettingAsBool("settings.nudging.restart.intro.screens"))
			{
				Footer.AddButton(this.CreateContinueButton<NudgingIntroTipsViewModel>(Alignment.Right, true));
			}
			else
			{
				Footer.AddButton(this.CreateContinueButton<NudgingRestartIntroViewModel>(Alignment.Right, true));
			}

			Footer.AddButton(this.CreateCancelButton(Alignment.Right));

			this.NavigationStrategy = new AnySelectedItemStrategy(() => this.PageElements);
			this.Title = this.CreateTitle(new StringsIds("NudgingReActivationHeader"));
		}

		protected override void CancelFlow()
		{
			// Nudging is turned off before either close path runs. With StateData present, the
			// base CancelFlow handles closing; otherwise only this page closes.
			Mvx.Resolve<INudgingManager>().NudgingEnabled = false;
			//If navigation stack started through another flow, then CancelFlow from base
			if (StateData != null)
			{
				base.CancelFlow();
			}
			else
				base.Close(this);
		}

		protected override Task<PageElementViewModel[]> CreateItems()
		{
			return Task.FromResult(new PageElementViewModel[]
			{
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
				MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("NudgingReActivationCaptionHeader")),
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
				MessagePageElementViewModel.CreateTitleWithText(new StringsIds("NudgingReActivationBody")),
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
				new MultipleChoiceHeaderPageElementViewModel<NudgingRestartChoice>(new StringsIds("NudgingReActivationOption1"), NudgingRestartChoice.ContinueFromWhereYouLeft),
				new MultipleChoiceHeaderPageElementViewModel<NudgingRestartChoice>(new StringsIds("NudgingReActivationOption2"), NudgingRestartChoice.StartFromTheBeginning)
			});

		}

		protected override void NavigationWillOccur()
		{
			// First throws InvalidOperationException when neither restart choice is selected.
			var SelectedItem = this.PageElements.First(x => x is MultipleChoiceHeaderPageElementViewModel<NudgingRestartChoice> && (x as MultipleChoiceHeaderPageElementViewModel<NudgingRestartChoice>).IsSelected) as MultipleChoiceHeaderPageElementViewModel<NudgingRestartChoice>;

			if (SelectedItem.SelectedValue == NudgingRestartChoice.StartFromTheBeginning)
			{
				// StartFromTheBeginning stores -1 as the level and then makes the singleton
				// NudgingManager reload its items; ContinueFromWhereYouLeft keeps the stored
				// level.
				persistenceManager.SetUserSetting("settings.nudging.level", -1);
				NudgingManager mgr = Mvx.GetSingleton<NudgingManager>();
				mgr.ReloadItems();
			}
			//If navigation stack started through another flow, then the new flow must follow through and set the RootViewModel  
			StateData.RootViewModel = this;  

		}  
	}  
}
