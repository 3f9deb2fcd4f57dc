/*
 * Drives a five-page onboarding tour with previous and next buttons, a paginator, and a got-it
 * button that takes the next button's place on the last page. The page number lives in the
 * footer's paginator. The CurrentPage setter writes that number, keeps a private copy and
 * refreshes whether the previous and next commands can run. CreateFooter must run before any page
 * change, since the setter and the button swaps go through FooterViewModel. CloseAction must be
 * set before got-it is pressed.
 */
using System;
using System.Collections.ObjectModel;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Help;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.OnBoarding
{
	public class OnBoardingItemsViewModel : MvxViewModel
    {
        private LabelViewModel header;
        private IconViewModel onBoardingIconImage;

		/// <summary>
		/// EvaluateCurrentPage takes a page index, while EvaluateCurrentPageCommand takes an item
		/// and looks up its index. Both apply the same button swap before changing the page.
		/// </summary>
		public MvxCommand<int> EvaluateCurrentPage { get; set; }
		public MvxCommand<HelpItemViewModel> EvaluateCurrentPageCommand { get; set; }

		/// <summary>
		/// Copy of the last page set through CurrentPage. The swap checks read it before the new
		/// page is assigned, so at that point it still holds the page being left.
		/// </summary>
		private int currentPage;

		private ToolbarButtonViewModel prevButton;
		private ToolbarButtonViewModel nextButton;
		private ToolbarButtonViewModel gotItButton;
		private MvxCommand previousCommand;
		private MvxCommand nextCommand;
		private IMvxCommand GotItCommand { get; set; }

		private readonly FontStyle HeaderFonstyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft;
		private readonly FontStyle TitleFonstyle = SharedThemeManager.LightTheme.FontStyles.Title;
		private readonly FontStyle BodyFonstyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonInactive;

		public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;

		public OnBoardingItemsViewModel()
        {
            OnBoardingItems = new ObservableCollection<HelpItemViewModel>();
			AddOnBoardingItems();
            CreateButtons();

            EvaluateCurrentPage = new MvxCommand<int>(SetCurrentPage);
			EvaluateCurrentPageCommand = new MvxCommand<HelpItemViewModel>(UpdateCurrentPage);
        }

		private void CreateButtons()
		{
			// The command fields are assigned inside these calls because EvaluateExecuteChanged
			// later raises CanExecuteChanged on them. The got-it button has no icon and no
			// can-execute check.
			prevButton = ButtonViewModelFactory.CreateToolbarButton("icon_arrow_left_circle_s", new StringsIds("HelpButtonPreviousLabel"), previousCommand = new MvxCommand(ChangePrevious, CanChangePrevious), ColorStyles.Dark, Alignment.Left);
			nextButton = ButtonViewModelFactory.CreateToolbarButton("icon_arrow_right_circle_s", new StringsIds("HelpButtonNextLabel"), nextCommand = new MvxCommand(ChangeNext, CanChangeNext), ColorStyles.Dark, Alignment.Right);
			gotItButton = ButtonViewModelFactory.CreateToolbarButton("", new StringsIds("NudgingTipConfirmButton"), GotItCommand = new MvxCommand(OnGotIt), ColorStyles.Dark, Alignment.Right);
		}

		public Action CloseAction { get; set; }

        private void AddOnBoardingItems()
        {
            // Each page gets a title, body text and help video name. The number of items sets the
            // paginator size and the last index used for the got-it swap.
            OnBoardingItems.Add(new HelpItemViewModel { Body = new LabelViewModel { Text = new StringsIds("HelpProgramsCardsText"), FontStyle = BodyFonstyle }, Title = new LabelViewModel { Text = new StringsIds("MoreHelpSubmenuChangingProgramsLabel"), FontStyle = TitleFonstyle }, HelpVideo = "help_program_change" });
            OnBoardingItems.Add(new HelpItemViewModel { Body = new LabelViewModel { Text = new StringsIds("HelpProgramsProgramOverviewText"), FontStyle = BodyFonstyle }, Title = new LabelViewModel { Text = new StringsIds("ProgOverviewHeaderTitle"), FontStyle = TitleFonstyle }, HelpVideo = "help_program_overview" });
            OnBoardingItems.Add(new HelpItemViewModel { Body = new LabelViewModel { Text = new StringsIds("HelpQuickButtonsQBText"), FontStyle = BodyFonstyle }, Title = new LabelViewModel { Text = new StringsIds("HelpQuickButtonsQBTitle"), FontStyle = TitleFonstyle }, HelpVideo = "help_quickbuttons" });
            OnBoardingItems.Add(new HelpItemViewModel { Body = new LabelViewModel { Text = new StringsIds("HelpSoundEnhancerIntroText"), FontStyle = BodyFonstyle }, Title = new LabelViewModel { Text = new StringsIds("HomeButtonLabelFineTune"), FontStyle = TitleFonstyle }, HelpVideo = "help_sound_enhancer" });
            OnBoardingItems.Add(new HelpItemViewModel { Body = new LabelViewModel { Text = new StringsIds("HelpVolumeControlsVolumeText"), FontStyle = BodyFonstyle }, Title = new LabelViewModel { Text = new StringsIds("HelpChapterTitleVolumeControls"), FontStyle = TitleFonstyle }, HelpVideo = "help_volume" });
        }
		 public LabelViewModel Header
        {
            get { return header; }
            set
            {
                if (value != header)
                {
                    header = value;
                    RaisePropertyChanged(() => Header);
                }
            }
        }

		public int CurrentPage
		{
			get
			{
				// Reads from the paginator rather than the private field, so FooterViewModel must
				// already exist.
				return FooterViewModel.PaginatorViewModel.CurrentPage;
			}
			set 
			{
				currentPage = value;
				FooterViewModel.PaginatorViewModel.CurrentPage = currentPage;

				RaisePropertyChanged(() => CurrentPage);

				// Re-evaluates CanChangePrevious and CanChangeNext so the arrow buttons turn on or
				// off for the new page.
				EvaluateExecuteChanged();
			}
		}

		public FooterViewModel FooterViewModel { get; set; }

		public IconViewModel OnBoardingIconImage
        {
            get { return onBoardingIconImage; }
            set
            {
                if (value != onBoardingIconImage)
                {
                    onBoardingIconImage = value;
                    RaisePropertyChanged(() => OnBoardingIconImage);
                }
            }
        }

		public int NumberOfSubSections
		{
			get { return OnBoardingItems.Count; }
		}

		public ObservableCollection<HelpItemViewModel> OnBoardingItems { get; set; }

		/// <summary>
		/// The footer is laid out as the previous button, then a paginator sized to the item count,
		/// then the next button. FooterViewModel is already set here, and the caller also stores
		/// the returned footer back into it.
		/// </summary>
		public FooterViewModel CreateFooter()
		{
			FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Dark);
			FooterViewModel.ButtonList.Add(prevButton);
			FooterViewModel.AddPaginator(NumberOfSubSections);
			FooterViewModel.ButtonList.Add(nextButton);

			return FooterViewModel;
		}

		private void UpdateCurrentPage(HelpItemViewModel onBoardingItemViewModel)
		{
			var pageIndex = OnBoardingItems.IndexOf(onBoardingItemViewModel);

			// An item that is not in the list gives -1 and is ignored, so the page and buttons
			// stay as they are.
			if(pageIndex < 0)
			{
				return;
			}

            // With five items, landing on index 4 puts got-it in place of next, and moving from 4
            // to 3 puts next back. Any other move leaves the buttons as they are.
            if (pageIndex == OnBoardingItems.Count - 1)
			{
				FooterViewModel.ReplaceButton(nextButton, gotItButton);
			}
			else if (currentPage == OnBoardingItems.Count - 1 && pageIndex == OnBoardingItems.Count - 2)
			{
				FooterViewModel.ReplaceButton(gotItButton, nextButton);
			}

			CurrentPage = pageIndex;
		}

		private void SetCurrentPage(int page)
		{
			if (page == OnBoardingItems.Count - 1)
			{
				FooterViewModel.ReplaceButton(nextButton, gotItButton);
			}
			else if (currentPage == OnBoardingItems.Count - 1 && page == OnBoardingItems.Count - 2)
			{
				FooterViewModel.ReplaceButton(gotItButton, nextButton);
			}

			CurrentPage = page;
		}

		public void ChangePrevious()
		{
			// CurrentPage-- reads the paginator, subtracts one and goes through the setter, which
			// updates currentPage before the check below. From page 4 of 5 it lands on 3, which
			// equals Count - 2, so next replaces got-it.
			CurrentPage--;

			if (currentPage == OnBoardingItems.Count - 2)
			{
				FooterViewModel.ReplaceButton(gotItButton, nextButton);
			};
		}

		public void ChangeNext()
		{
			// From page 3 of 5 this moves to 4, the last index, so got-it replaces next.
			CurrentPage++;

			if (CurrentPage == OnBoardingItems.Count - 1)
			{
				FooterViewModel.ReplaceButton(nextButton, gotItButton);
			};
		}

		public bool CanChangePrevious()
		{
			// With five items, previous is enabled on pages 1 to 4.
			return CurrentPage > 0;
		}

		public bool CanChangeNext()
		{
			// With five items, next is enabled on pages 0 to 3.
			return CurrentPage < NumberOfSubSections - 1;
		}

		private void OnGotIt()
		{
			// Invokes the owner's close callback. If none has been set, this call throws.
			CloseAction();
		}

		public void EvaluateExecuteChanged()
		{
			previousCommand.RaiseCanExecuteChanged();
			nextCommand.RaiseCanExecuteChanged();
		}
    }
}
