/*
 * Asks for a satisfaction rating through three smiley choices and hands the result to the shared
 * navigation manager. Init makes sure the manager holds a rating record: it fetches one from the
 * repository when none is set, and sends the flow to the submit-error state if the fetch returns
 * none. The first click on a choice marks it selected, disables all three, writes the mapped
 * rating value onto the manager's current rating and advances the flow. IsLoading covers the
 * fetch.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;

using MvvmCross.Core.ViewModels;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.FittingRating
{
    public class FittingRatingSatisfactionViewModel : MvxViewModel
    {
        private readonly IFittingRatingNavigationManager FittingRatingNavigationManager;
        private readonly IFittingRatingRepository FittingRatingRepository;
        private const string IconOutlineBase = "ros_fitting_outline_";
        private const string IconFilledBase = "ros_fitting_filled_";
        private const string IconDefaultSad = "ros_fitting_outline_sad";
        private const string IconDefaultNeutral = "ros_fitting_outline_mellow";
        private const string IconDefaultHappy = "ros_fitting_outline_smile";
        private const string IconSelectedSad = "ros_fitting_filled_sad";
        private const string IconSelectedNeutral = "ros_fitting_filled_mellow";
        private const string IconSelectedHappy = "ros_fitting_filled_smile";

        private bool _isLoading;

        public FittingRatingSatisfactionViewModel(IFittingRatingNavigationManager fittingRatingNavigationManager, IFittingRatingRepository fittingRatingRepository)
        {
            TintColor = SharedThemeManager.LightTheme.Brand;

            FittingRatingNavigationManager = fittingRatingNavigationManager;
            FittingRatingRepository = fittingRatingRepository;

            // Each choice pairs an outline icon with its filled counterpart and a selection color:
            // Sad uses the alert color, Neutral the mellow color and Happy the success color.
            SadChoice = CreateChoiceViewModel(
                 new StringsIds("FPRSatisfactionAnswerBad"),
                 IconDefaultSad,
                 IconSelectedSad,
                 SharedThemeManager.LightTheme.Alert,
                 FittingRatingSmileyEnums.Sad);
           
            NeutralChoice = CreateChoiceViewModel(
                 new StringsIds("FPRSatisfactionAnswerMedium"),
                 IconDefaultNeutral,
                 IconSelectedNeutral,
                 SharedThemeManager.LightTheme.Mellow,
                 FittingRatingSmileyEnums.Neutral);
            
            HappyChoice = CreateChoiceViewModel(
                 new StringsIds("FPRSatisfactionAnswerGood"),
                 IconDefaultHappy,
                 IconSelectedHappy,
                 SharedThemeManager.LightTheme.Success,
                 FittingRatingSmileyEnums.Happy);

            RatingInfoText = Gandalf.ROS.Common.RosStylingHelper.CreateCenterHeader(new StringsIds("FPRSatisfactionQuestion"));

            SatisfiedText = new LabelViewModel
            {
                Text = new StringsIds("FPRDisclaimerFooter"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.LegalDisclaimerSmallBody
            };
        }

        /// <summary>
        /// Commands are cleared right after selection, so a second tap can't overwrite the rating
        /// or advance the flow twice. Writing to CurrentRating.Value needs a non-null
        /// CurrentRating, which Init arranges.
        /// </summary>
        private void OnChoiceClicked(ChoiceViewModel<FittingRatingSmileyEnums> choice)
        {
            choice.IsSelected = true;
            RemoveClickCommands();

            FittingRatingNavigationManager.CurrentRating.Value = MapFromSmileyViewModel(choice);
            SubmitChoice();
        }

        /// <summary>
        /// Example: tapping Happy maps Happy to Good, which the parent view model then checks to
        /// pick its thank-you buttons; any unlisted category falls back to NotDefined.
        /// </summary>
        private RFTRatingsValue MapFromSmileyViewModel(ChoiceViewModel<FittingRatingSmileyEnums> choice)
        {
            switch (choice.CategoryEnum)
            {
                case FittingRatingSmileyEnums.Sad:
                    return RFTRatingsValue.Bad;
                case FittingRatingSmileyEnums.Neutral:
                    return RFTRatingsValue.Medium;
                case FittingRatingSmileyEnums.Happy:
                    return RFTRatingsValue.Good;
                default:
                    return RFTRatingsValue.NotDefined;
            }
        }

        private void SubmitChoice()
        {
            FittingRatingNavigationManager.GoToNextState();
        }

        public LabelViewModel SatisfiedText { get; set; }
        public LabelViewModel RatingInfoText { get; set; }

        public ChoiceViewModel<FittingRatingSmileyEnums> SadChoice { get; set; }

        public ChoiceViewModel<FittingRatingSmileyEnums> NeutralChoice { get; set; }

        public ChoiceViewModel<FittingRatingSmileyEnums> HappyChoice { get; set; }
        public GNColor TintColor { get; set; }
        public async Task Init()
        {
            // If already set, no need to fetch.
            if (FittingRatingNavigationManager.CurrentRating == null)
            {
                IsLoading = true;
                // IsLoading is true only across this repository call and is cleared on both the
                // null path and the success path.
                var fittingRating = await FittingRatingRepository.GetFittingRating();
                // A null result routes to the error page instead of leaving CurrentRating null,
                // which OnChoiceClicked could not write into.
                if (fittingRating == null)
                {
                    IsLoading = false;
                    SetErrorState();
                    return;
                }

                FittingRatingNavigationManager.CurrentRating = fittingRating;
                IsLoading = false;
            }
        }

        private void RemoveClickCommands()
        {
            SadChoice.ClickCommand = null;
            NeutralChoice.ClickCommand = null;
            HappyChoice.ClickCommand = null;
        }

        /// <summary>
        /// The submit state is set to SubmitError before advancing, so the transition runs with the
        /// error already recorded.
        /// </summary>
        private void SetErrorState()
        {
            FittingRatingNavigationManager.SubmitStateEnum = SubmitStateEnum.SubmitError;
            FittingRatingNavigationManager.GoToNextState();
        }

        private ChoiceViewModel<FittingRatingSmileyEnums> CreateChoiceViewModel(StringsIds label, string defaultIcon, string selectedIcon, GNColor selectedColor, FittingRatingSmileyEnums fittingRatingSmileyEnum)
        {
            // The icon starts on the default outline name with the shared element color, and
            // IsSelected later swaps it.
            var viewmodel = new ChoiceViewModel<FittingRatingSmileyEnums>(defaultIcon, selectedIcon)
            {
                Label = new LabelViewModel
                {
                    Text = label,
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                },
                Icon = new IconViewModel()
                {
                    IconName = defaultIcon,
                    NormalColor = SharedThemeManager.LightTheme.Element,
                    SelectedColor = selectedColor
                },
                CategoryEnum = fittingRatingSmileyEnum
            };

            // The lambda captures the new instance itself, so the handler receives exactly the
            // choice that was tapped; it is attached after the initializer because the variable
            // can't be referenced inside its own initializer.
            viewmodel.ClickCommand = new MvxCommand(() => OnChoiceClicked(viewmodel));
            return viewmodel;
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
    }
}
