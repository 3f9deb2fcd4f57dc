/*
 * Page that asks the user to pick a nudging level from three choices and then turns nudging on
 * with it. The Go footer button stores a UTC timestamp, flushes the user settings and runs
 * NavigationWillOccur. That hook saves the level, reports it to tracking and enables nudging
 * through NudgingManager, after which the page closes StateData.RootViewModel. Cancel disables
 * nudging and closes the root view model, or this page when there is none.
 */
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Managers;
using System.Linq;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.Nudging;
using Persistence;
using System.Globalization;
using Gandalf.UI;
using Common;

namespace Gandalf.ViewModels.Nudging
{
	public class NudgingIntroTipsViewModel : ROSPageViewModel<NudgingStateManager, NudgingState>
	{
		private SelectionManager selectionManager;
		private IPersistenceManager persistenceManager;

		public NudgingIntroTipsViewModel()
		{
			// The manager is single-select, so at most one choice element is selected;
			// NavigationWillOccur depends on this when it takes the first selected one.
			selectionManager = new SelectionManager(this, true);
			selectionManager.AllowMultiSelect = false;
			// The constructor blocks until the persistence manager is resolved, so the page cannot
			// be built without it.
			Task<IPersistenceManager> task = Singleton.Get<IPersistenceManager>();
			task.Wait();
			persistenceManager = task.Result;

			var commandTocMilestone6Action = new SimplePageButtonCommand(m =>
			{
				// The invariant culture keeps the stored timestamp format the same whatever the
				// device locale.
				persistenceManager.SetUserSetting("settings.nudging.time.stamp", System.DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
				persistenceManager.FlushUserSettings ();
				this.NavigationWillOccur();
				// NudgingRestartViewModel sets this root to itself when the user comes through the
				// restart flow.
				Close(StateData.RootViewModel);

			}, m => !NavigationBlocked);
			Footer.AddButton(CreateButton(commandTocMilestone6Action, CreateBoldButtonLabel(new StringsIds("NudgingIntroGoButton")), null, ToolbarButtonType.Navigation, Alignment.Right));
			Footer.AddButton(this.CreateCancelButton(Alignment.Right));

			this.NavigationStrategy = new AnySelectedItemStrategy(() => this.PageElements);
			this.Title = this.CreateTitle(new StringsIds("NudgingIntroHeader"));
		}

		void SendToDispenser(NudgingIntroTipsViewModel model)
		{
			base.Close(model);
		}

		bool CanSendToDispenser(NudgingIntroTipsViewModel model)
		{
			return true;
		}

		protected override Task<PageElementViewModel[]> CreateItems()
		{
			return Task.FromResult(new PageElementViewModel[]
			{
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
				MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("NudgingIntroCaptionHeader2")),
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("NudgingIntroBody2")),

				new ChoicePageElementViewModel<NudgingChoice>(new StringsIds("NudgingIntro2Option1"),NudgingChoice.Beginner),
				new ChoicePageElementViewModel<NudgingChoice>(new StringsIds("NudgingIntro2Option2"),NudgingChoice.Intermediate ),
				new ChoicePageElementViewModel<NudgingChoice>(new StringsIds("NudgingIntro2Option3"),NudgingChoice.Expert ),

				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),

				MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("NudgingReActivationSubHeader")),

			});
		}

		/// <summary>
		/// Saves the Selected Nudging Level to persistence
		/// </summary>
		protected override void NavigationWillOccur()
		{
			// First throws InvalidOperationException when no choice is selected, so this must run
			// only after a selection. The casts to int and to NudgingLevel rely on the
			// NudgingChoice values matching those numbers.
			var SelectedItem = this.PageElements.First(x => x is ChoicePageElementViewModel<NudgingChoice> && (x as ChoicePageElementViewModel<NudgingChoice>).IsSelected) as ChoicePageElementViewModel<NudgingChoice>;

			persistenceManager.SetUserSetting("settings.nudging.level", (int)SelectedItem.SelectedValue);			
			this.Tracker.CustomDimensionEvent().SetCustomDimension((int)SelectedItem.SelectedValue, UserDimension.NudgeLevel);
            this.Tracker.GuidingTipsEvent().GuidingTips("Menu", "Enable");
			NudgingManager mgr = Mvx.Resolve<NudgingManager>();
			mgr.NudgingEnabled = true;
			mgr.SetSkippedStatusOnMotivationalNudges((NudgingLevel)SelectedItem.SelectedValue);

		}

		protected override void CancelFlow()
		{
			Mvx.Resolve<INudgingManager>().NudgingEnabled = false;
			// The root view model is closed when the flow has one; otherwise only this page
			// closes.
			if (StateData != null && StateData.RootViewModel != null)
			{
				base.Close(StateData.RootViewModel);
			}
			else
			{
				base.Close(this);
			}
		}
	}
}
