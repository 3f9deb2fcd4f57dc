/*
 * Runs a fitting-rating questionnaire. A shared navigation manager holds the current rating, the
 * submit state and the current page. Each call to GoToNextState works out the next view model type
 * from those values and raises ChoiceSelected with that type. The compare view model writes the
 * user's comparison onto the shared rating and advances. The uploading view model submits the
 * rating through the repository, sets the submit state from the result and advances again, which
 * leads to the thank-you page or the error page. The repository reads and updates the rating
 * through the cloud manager; in demo mode it waits one second and reports success instead.
 */
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Model;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Threading.Tasks;

#pragma warning disable
namespace Gandalf.ViewModels.FittingRating
{
	public class FittingRatingNavigationManager : IFittingRatingNavigationManager
    {

        #region properties
        public Type CurrentPage { get; private set; }
        public RemoteFineTuningRatingsModel CurrentRating { get; set; }
        public SubmitStateEnum SubmitStateEnum { get; set; }
        public event EventHandler ChoiceSelected;
        public string Caller { get; set; }
        #endregion

        #region Mehtods

        /// <summary>
        /// Updates CurrentPage before raising the event, so a subscriber reading CurrentPage sees
        /// the same type it receives in NavigationEventArgs.NextPage.
        /// </summary>
        public void GoToNextState()
        {
            CurrentPage = GetNextPage();
            ChoiceSelected?.Raise(this, new NavigationEventArgs()
            {
                NextPage = CurrentPage
            });
        }

        /// <summary>
        /// Example: a non-first fit with a non-Empty, non-Positive value, an Empty comparison and
        /// NotSubmitted leads to the compare page. Once a comparison is set, the next page is
        /// uploading. After that the flow goes to thank-you when the state is Submitted, or to the
        /// error page when it is SubmitError.
        /// </summary>
        private Type GetNextPage()
        {
            // A missing or Empty rating opens the satisfaction page only before any submit
            // attempt. After an attempt it falls through to the error or thank-you checks.
            if (CurrentRating == null || CurrentRating.Value == RFTRatingsValue.Empty)
            {
                if (SubmitStateEnum == SubmitStateEnum.NotSubmitted)
                    return typeof(FittingRatingSatisfactionViewModel);
            }

            if (DoShowComparePage(CurrentRating))
                return typeof(FittingRatingCompareViewModel);
            
            // Reached when the compare page is not needed, for example on a first fit, a Positive
            // value or a comparison that is already filled in. A non-Empty, unsubmitted rating
            // then goes to upload.
            if (CurrentRating != null && CurrentRating.Value != RFTRatingsValue.Empty &&    SubmitStateEnum == SubmitStateEnum.NotSubmitted)
                return typeof(FittingRatingUploadingViewModel);

            if (SubmitStateEnum == SubmitStateEnum.SubmitError)
                return typeof(FittingRatingErrorUploadViewModel);

            // Covers the Submitted state, and also a missing or Empty rating once a submit attempt
            // has been made.
            return typeof(FittingRatingThankYouViewModel);
        }

        /// <summary>
        /// Returns false for a null rating, so GetNextPage can pass CurrentRating without checking
        /// it first.
        /// </summary>
        private bool DoShowComparePage(RemoteFineTuningRatingsModel rating)
        {
            if (rating == null)
                return false;

            return !rating.IsFirstFit &&
                    rating.Value != RFTRatingsValue.Positive &&
                    rating.FittingComparison == FittingComparisonValue.Empty &&
                    SubmitStateEnum == SubmitStateEnum.NotSubmitted;
        }


        /// <summary>
        /// After a reset, the rating is null and the state is NotSubmitted. The next GoToNextState
        /// therefore starts again at the satisfaction page.
        /// </summary>
        public void ResetState()
        {
            CurrentRating = null;
            CurrentPage = null;
            this.SubmitStateEnum = SubmitStateEnum.NotSubmitted;
        }

        #endregion
    }

	/// <summary>
	/// Asks how the current fitting compares with the previous one and offers three choices. The
	/// first tap writes the comparison onto the shared rating and advances the flow.
	/// </summary>
	public class FittingRatingCompareViewModel : MvxViewModel
	{

		public LabelViewModel QuestionText { get; set; }
		public ChoiceViewModel<FittingRatingCompareEnums> SameChoice { get; set; }
		public ChoiceViewModel<FittingRatingCompareEnums> WorseChoice { get; set; }
		public ChoiceViewModel<FittingRatingCompareEnums> BetterChoice { get; set; }

		#region Dependencies

		private readonly IFittingRatingNavigationManager FittingRatingNavigationManager;

		#endregion


		public FittingRatingCompareViewModel(IFittingRatingNavigationManager fittingRatingNavigationManager)
		{
			this.FittingRatingNavigationManager = fittingRatingNavigationManager;

			// Each choice uses the outline icon as its default and the filled icon when selected.
			// Its normal colour follows the choice's meaning: alert for worse, element for same,
			// success for better.
			WorseChoice = CreateChoiceViewModel(new StringsIds("FPRCompareAnswerBad"), IconOutlineBase + "minus", IconFilledBase + "minus", SharedThemeManager.LightTheme.Alert, FittingRatingCompareEnums.Worse);
			SameChoice = CreateChoiceViewModel(new StringsIds("FPRCompareAnswerMedium"), IconOutlineBase + "equal", IconFilledBase + "equal", SharedThemeManager.LightTheme.Element, FittingRatingCompareEnums.Same);
			BetterChoice = CreateChoiceViewModel(new StringsIds("FPRCompareAnswerGood"), IconOutlineBase + "plus", IconFilledBase + "plus", SharedThemeManager.LightTheme.Success, FittingRatingCompareEnums.Better);

			QuestionText = RosStylingHelper.CreateCenterHeader(new StringsIds("FPRCompareQuestion"));
		}

		/// <summary>
		/// Requires the navigation manager's CurrentRating to be non-null, because the comparison
		/// is written directly onto it.
		/// </summary>
		private void OnChoiceClicked(ChoiceViewModel<FittingRatingCompareEnums> choice)
		{
			choice.IsSelected = true;

			// Clears all three commands before the comparison is written and the flow advances, so
			// the tapped choices are left with no command to run.
			RemoveClickCommands();

			// Setting a non-Empty comparison makes DoShowComparePage return false. GoToNextState
			// then moves on to the uploading page instead of showing this page again.
			this.FittingRatingNavigationManager.CurrentRating.FittingComparison = MapFromComparisonViewModel(choice);

			SubmitChoice();
		}

		private FittingComparisonValue MapFromComparisonViewModel(ChoiceViewModel<FittingRatingCompareEnums> choice)
		{
			switch (choice.CategoryEnum)
			{
				case FittingRatingCompareEnums.Same:
					return FittingComparisonValue.Equal;
				case FittingRatingCompareEnums.Worse:
					return FittingComparisonValue.Worse;
				case FittingRatingCompareEnums.Better:
					return FittingComparisonValue.Better;

			}
			// An unmapped category gives Empty. The rating then still qualifies for the compare
			// page, so the next state would be this page again.
			return FittingComparisonValue.Empty;
		}

		private void SubmitChoice()
		{
			this.FittingRatingNavigationManager.GoToNextState();
		}

		private void RemoveClickCommands()
		{
			SameChoice.ClickCommand = null;
			WorseChoice.ClickCommand = null;
			BetterChoice.ClickCommand = null;
		}

		private ChoiceViewModel<FittingRatingCompareEnums> CreateChoiceViewModel(StringsIds label, string defaultIcon, string selectedIcon, GNColor defaultColor, FittingRatingCompareEnums fittingRatingCompareEnum)
		{
			ChoiceViewModel<FittingRatingCompareEnums> choiceViewModel = new ChoiceViewModel<FittingRatingCompareEnums>(defaultIcon, selectedIcon)
			{
				Label = new LabelViewModel() { Text = label, FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered },
				Icon = new IconViewModel() { IconName = defaultIcon, NormalColor = defaultColor, SelectedColor = SharedThemeManager.LightTheme.Element },
				CategoryEnum = fittingRatingCompareEnum
			};

			// The lambda captures the local choiceViewModel, which is already assigned when the
			// command runs, so each command passes its own choice to OnChoiceClicked.
			choiceViewModel.ClickCommand = new MvxCommand(() => OnChoiceClicked(choiceViewModel));

			return choiceViewModel;
		}
		/// <summary>
		/// Icon names are built from a prefix and a suffix of minus, equal or plus. The outline
		/// prefix gives the unselected icon and the filled prefix gives the selected one.
		/// </summary>
		private const string IconOutlineBase = "ros_fitting_outline_";
		private const string IconFilledBase = "ros_fitting_filled_";
		private const string IconDefaultWorse = IconOutlineBase + "minus";
		private const string IconDefaultSame = IconOutlineBase + "equal";
		private const string IconDefaultBetter = IconOutlineBase + "plus";

		private const string IconSelectedWorse = IconFilledBase + "minus";
		private const string IconSelectedSame = IconFilledBase + "equal";
		private const string IconSelectedBetter = IconFilledBase + "plus";
	}

	public class FittingRatingUploadingViewModel : MvxViewModel
	{
		#region Logger
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FittingRatingUploadingViewModel>();
		#endregion

		public GNColor TintColor { get; set; } = SharedThemeManager.LightTheme.Brand;

		#region Dependencies

		private readonly IFittingRatingNavigationManager FittingRatingNavigationManager;
		private readonly IFittingRatingRepository FittingRatingRepository;
        private readonly ITracker _tracker;

		#endregion

		public FittingRatingUploadingViewModel(IFittingRatingNavigationManager fittingRatingNavigationManager, IFittingRatingRepository fittingRatingRepository, ITracker tracker)
		{
			FittingRatingNavigationManager = fittingRatingNavigationManager;
			FittingRatingRepository = fittingRatingRepository;
            _tracker = tracker;
        }

		/// <summary>
		/// Submits the shared rating. A true result sets Submitted and records a tracking event
		/// with the caller, the comparison and the value. A false result or any exception sets
		/// SubmitError. The flow advances in every case.
		/// </summary>
		public async Task Init()
		{
			try
			{
				if (await FittingRatingRepository.SubmitFittingRating(FittingRatingNavigationManager.CurrentRating))
				{
					_tracker.FittingRatingEvent().FittingRatingSucceded(FittingRatingNavigationManager.Caller, FittingRatingNavigationManager.CurrentRating.FittingComparison.ToString(), FittingRatingNavigationManager.CurrentRating.Value.ToString());
					FittingRatingNavigationManager.SubmitStateEnum = SubmitStateEnum.Submitted;
				}
				else
				{
					FittingRatingNavigationManager.SubmitStateEnum = SubmitStateEnum.SubmitError;
				}
			}
			catch (Exception exp)
			{
				logger.Error(exp, "Exception in FittingRatingUploadingViewModel.Init.");
				FittingRatingNavigationManager.SubmitStateEnum = SubmitStateEnum.SubmitError;
			}

			// Runs after the state is set, so GetNextPage chooses thank-you for Submitted and the
			// error page for SubmitError.
			FittingRatingNavigationManager.GoToNextState();
		}

	}
	/// <summary>
	/// Shows only static labels and an animated alert. It has no commands of its own.
	/// </summary>
	public class FittingRatingErrorUploadViewModel : MvxViewModel
	{
		public FittingRatingErrorUploadViewModel()
		{
			SorryText = RosStylingHelper.CreateCenteredMessageLabel(new StringsIds("FPRUnsuccessfulHeader"));
			AnimatedAlertViewModel = new AnimatedAlertViewModel();
			TryAgainLaterText = RosStylingHelper.CreateCenterHeader(new StringsIds("FPRUnsuccessfulBody"));
		}

		public LabelViewModel SorryText { get; set; }
		public AnimatedAlertViewModel AnimatedAlertViewModel { get; set; }
		public LabelViewModel TryAgainLaterText { get; set; }
	}

    public class FittingRatingRepository : IFittingRatingRepository
	{
        #region Logger
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FittingRatingRepository>();
        #endregion

        #region Properties 
        /// <summary>
        /// Raised only from SubmitFittingRating, and only when the update reports success. This
        /// includes demo mode, where the update always succeeds.
        /// </summary>
        public event EventHandler FittingRatingSubmitted;
        readonly Cloud.ICloudManager CloudManager;
        readonly IHearingModel HearingModel;
        #endregion
        
        #region CTOR
        public FittingRatingRepository(Cloud.ICloudManager cloudManager, IHearingModel hearingModel)
        {
            this.CloudManager = cloudManager;
            this.HearingModel = hearingModel;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing in demo mode or when the current rating cannot be read. Otherwise it sends
        /// the fetched rating back with the RemindLater status.
        /// </summary>
        public async Task RemindAnotherTime()
        {
            if (HearingModel.DemoMode)
                return;

            var remoteFineTuningRatingsModel = await GetFittingRating();

            if (remoteFineTuningRatingsModel == null)
                return;

            await UpdateFittingRatingAsync(remoteFineTuningRatingsModel, RFTRatingsStatus.RemindLater);
        }

        /// <summary>
        /// Does the same as RemindAnotherTime but sends the DoNotAsk status.
        /// </summary>
        public async Task StopReminding()
        {
            if (HearingModel.DemoMode)
                return;

            var remoteFineTuningRatingsModel = await GetFittingRating();

            if (remoteFineTuningRatingsModel == null)
                return;

            await UpdateFittingRatingAsync(remoteFineTuningRatingsModel, RFTRatingsStatus.DoNotAsk);
        }

        /// <summary>
        /// Has no demo check of its own; UpdateFittingRatingAsync handles demo mode by returning
        /// true after a delay.
        /// </summary>
        public async Task<bool> SubmitFittingRating(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel)
        {
            var updateResult = await UpdateFittingRatingAsync(remoteFineTuningRatingsModel, RFTRatingsStatus.Rated);

            if (updateResult) // Raise event if submitting completes and successes
                FittingRatingSubmitted.Raise(this, EventArgs.Empty);

            return updateResult;
        }
        
        /// <summary>
        /// A failed read returns false. Any status other than Rated or Dismissed returns true,
        /// including RemindLater and DoNotAsk.
        /// </summary>
        public async Task<bool> CanRateFitting()
        {
            var fittingRating = await GetFittingRating();

            if (fittingRating == null)
                return false;

            return fittingRating.Status != RFTRatingsStatus.Rated &&
                   fittingRating.Status != RFTRatingsStatus.Dismissed;
        }

        /// <summary>
        /// Exceptions are logged and turned into null, so every caller treats null as a failed
        /// read. In demo mode it returns a new default model after one second.
        /// </summary>
        public async Task<RemoteFineTuningRatingsModel> GetFittingRating()
        {
            try
            {
                if (HearingModel.DemoMode)
                {
                    await Task.Delay(1000);
                    return new RemoteFineTuningRatingsModel();
                }

                return await CloudManager.FR.GetFittingRatingAsync();
            }
            catch (Exception e)
            {
                logger.Error(e, "Error getting fitting rating");

                return null;
            }
        }

        /// <summary>
        /// Sets the status on the caller's model before the demo check and the cloud call, so the
        /// object keeps the new status even when the update fails. A null model throws inside the
        /// try and returns false.
        /// </summary>
        public async Task<bool> UpdateFittingRatingAsync(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel, RFTRatingsStatus status)
        {
            try
            {
                remoteFineTuningRatingsModel.Status = status;
                
                if (HearingModel.DemoMode)
                {
                    await Task.Delay(1000);
                    return true;
                }

                return await CloudManager.FR.UpdateFittingRatingAsync(remoteFineTuningRatingsModel);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error updating fitting rating");

                return false;
            }
        }
        #endregion
    }
}
