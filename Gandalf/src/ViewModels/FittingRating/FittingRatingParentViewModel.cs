/*
 * Hosts the fitting-rating flow, reacting to the navigation manager's ChoiceSelected events by
 * showing the next page view model and reshaping the header and footer buttons for it. Init passes
 * the caller in before Start, which advances the manager to its first state after a yield, clears
 * the rating badge counter and records a navigation event. Every close path goes through OnClose,
 * which resets the manager's state before closing this view model; some footer actions then start
 * a problem-report flow or a rollback. Dispose detaches the handler the constructor attaches.
 */
using Gandalf.Classes;
using Gandalf.ROS;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.FittingRating
{
    public class FittingRatingParentViewModel : MvxViewModel, IDisposable
    {
        private readonly IFittingRatingNavigationManager FittingRatingNavigationManager;
        private readonly IFittingRatingRepository FittingRatingRepository;
        private Type _currentPage;
        private string Caller;
        private readonly ITracker _tracker;

        public HeaderViewModel HeaderViewModel { get; private set; }
        public FooterViewModel FooterViewModel { get; private set; }
        public Type CurrentPage
        {
            get { return _currentPage; }
            set { SetProperty(ref _currentPage, value); }
        }

        public FittingRatingParentViewModel(IFittingRatingNavigationManager fittingRatingNavigationManager, IFittingRatingRepository fittingRatingRepository, ITracker tracker)
        {
            FittingRatingNavigationManager = fittingRatingNavigationManager;
            FittingRatingRepository = fittingRatingRepository;
            FittingRatingNavigationManager.ChoiceSelected += UpdateHeaderAndFootterOnChoiceSelected;

            HeaderViewModel = HeaderViewModelFactory.CreateHeader(new StringsIds("FPRHeader"), ColorStyles.Light)
                .AddCloseButton(ShowDialogClose);
            // Recolors whichever button is first in the header list; an empty list would make
            // FirstOrDefault return null and the Icon access throw.
            HeaderViewModel.ButtonList.FirstOrDefault().Icon.NormalColor = SharedThemeManager.LightTheme.Element;

            FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Light);
            _tracker = tracker;
            Caller = null;
        }

        /// <summary>
        /// Caller is stored here and mirrored onto the navigation manager; MvvmCross runs Init
        /// before Start, so the manager has it before the first state is entered.
        /// </summary>
        public void Init(Source param)
        {
            Caller = param.Caller;
            FittingRatingNavigationManager.Caller = Caller;
        }

        public override async void Start()
        {
            base.Start();

            // Hack to make sure view is initalized, to ensure that navigation event is sent out after view is initialized.
            await Task.Yield();
            FittingRatingNavigationManager.GoToNextState();
          
            var badgeManager = Mvx.GetSingleton<IBadgeManager>();
            // The counter is cleared under a separate key in demo mode, so demo ratings and real
            // push ratings keep separate counts.
            badgeManager.SetCount(0, DemoModeHelper.IsInDemoMode ? "RftRatingDemoCountKey" : "RftRatingPushCountKey");
            badgeManager.Save();

            _tracker.NavigationEvent().NavigatedTo(ViewType.FittingRating);
        }

        private void UpdateHeaderAndFootterOnChoiceSelected(object sender, EventArgs e)
        {
            // The as-cast yields null for any other EventArgs type, and reading NextPage would
            // then throw NullReferenceException, so the manager must raise NavigationEventArgs.
            var eventArgs = e as NavigationEventArgs;
            // Buttons are adjusted before CurrentPage changes and the page is shown, so bindings
            // already see the final header and footer.
            UpdateHeaderAndFooter(eventArgs.NextPage);
            CurrentPage = eventArgs.NextPage;
            ShowViewModel(eventArgs.NextPage);
        }

        private void UpdateHeaderAndFooter(Type currentPage)
        {
            // Cases are checked in order. Thank-you with a Good rating, or the upload-error page,
            // swaps the header close for a footer close. The uploading page only removes the
            // header close. Thank-you with any other rating removes it and adds No Thanks and
            // Start RSR buttons. Other pages leave both bars unchanged. Example: a Medium rating
            // reaching thank-you fails the first test and hits the third.
            if ((currentPage == typeof(FittingRatingThankYouViewModel) && this.FittingRatingNavigationManager.CurrentRating.Value == RFTRatingsValue.Good)
                || currentPage == typeof(FittingRatingErrorUploadViewModel))
            {
                RemoveHeaderCloseButton();
                AddFooterCloseButton();
            }
            else if (currentPage == typeof(FittingRatingUploadingViewModel))
            {
                RemoveHeaderCloseButton();
            }
            else if (ShouldShowRSRThanksVariant(currentPage))
            {
                RemoveHeaderCloseButton();
                AddFooterNoThanksElaborate();
            }
        }

        private void ShowDialogClose()
        {
            // Choosing the close option first records a remind-later request, then tears the flow
            // down; the other button has no command of its own.
            var closeButton = new MvxCommand(() =>
            {
                FittingRatingRepository.RemindAnotherTime();
                OnClose();
            });

            var buttons = new System.Collections.Generic.List<DialogButtonViewModel>  {
               DialogViewModelInitArguments.CreateDefaultButton(
                    new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"),
                    closeButton),
                DialogViewModelInitArguments.CreateBoldButton(
                    new StringsIds("FPRAbortAlertButtonLabelDontClose"), null)
            };

            DialogViewModel.ShowDialog(
              new StringsIds("FPRAbortAlertHeader"),
              new StringsIds("FPRAbortAlertBody"),
              buttons,
              uitestid: UITestIDs.DialogBoxAreYouSure);
        }

        private void OnClose()
        {
            FittingRatingNavigationManager.ResetState();
            Close(this);
        }

        private void AddHeaderCloseButton()
        {
        }

        private void RemoveHeaderCloseButton()
        {
            // The button is matched by its Cancel type rather than its icon, and it is disabled
            // before removal; when none is left, the call does nothing.
            var closeButtonViewModel = FindHeaderCloseButton();
            if (closeButtonViewModel != null)
            {
                closeButtonViewModel.Enabled = false;
                HeaderViewModel.ButtonList.Remove(closeButtonViewModel);
            }
        }

        private ToolbarButtonViewModel FindHeaderCloseButton()
        {
            return HeaderViewModel.ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Cancel);
        }

        private void AddFooterCloseButton()
        {
            if (DoesFooterContainCloseButton())
            {
                return;
            }

            FooterViewModel.AddBoldButton(
                null,
                new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"),
                new MvxCommand(OnClose),
                horizontalAlignment: Alignment.Center, iconHorizontalAlignment: Alignment.Left);
        }

        private void AddFooterNoThanksElaborate()
        {
            FooterViewModel.AddButton(string.Empty,
                new StringsIds("ConsentPopupButtonNoThanks"),
                new MvxCommand(CloseForThanksViewModel),
                Alignment.Left);

            FooterViewModel.AddBoldButton(
                null,
                new StringsIds("FPRButtonLabelStartRSR"),
                new MvxCommand(StartRSR),
                horizontalAlignment: Alignment.Right, iconHorizontalAlignment: Alignment.Left);
        }

        private void StartRSR()
        {
            var rating = FittingRatingNavigationManager.CurrentRating;
            // The rating is read before OnClose resets the manager's state; its FittingComparison
            // is passed to the problem-definition flow, flagged as started from here.
            OnClose();
            ShowViewModel<DefineProblemViewModel>(new DefineProblemViewModel.DefineProblemViewModelInitArguments() { StartedFromFPR = true, ComparisonValue = rating.FittingComparison });
        }

        private void CloseForThanksViewModel()
        {
            var rating = this.FittingRatingNavigationManager.CurrentRating;
            OnClose();
            var viewModel = new ROSDialogViewModel();
            // The availability check is evaluated last, only for an Equal comparison outside demo
            // mode.
            if (rating.FittingComparison == FittingComparisonValue.Equal && !DemoModeHelper.IsInDemoMode && viewModel.CheckIfAnyRfxAvailable())
            {
                viewModel.StartRollback();
            }
        }

        private bool DoesFooterContainCloseButton()
        {
            // Detects the button by comparing each label's text with the resolved string for the
            // same key that AddFooterCloseButton uses; buttons without a label are skipped.
            return FooterViewModel.ButtonList.Any(x => x.Label != null && x.Label.Text.Text == Resources.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall);
        }

        public void UpdateCurrentPage()
        {
            FittingRatingNavigationManager.GoToNextState();
        }

        private bool ShouldShowRSRThanksVariant(Type currentPage)
        {
            // Bad, Medium and NotDefined all count as not Good here, so each gets the RSR variant.
            return currentPage == typeof(FittingRatingThankYouViewModel) &&
                   FittingRatingNavigationManager.CurrentRating.Value != RFTRatingsValue.Good;
        }

        public void Dispose()
        {
            FittingRatingNavigationManager.ChoiceSelected -= UpdateHeaderAndFootterOnChoiceSelected;
        }

        public class Source
        {
            public string Caller { get; set; }
        }
    }
}
