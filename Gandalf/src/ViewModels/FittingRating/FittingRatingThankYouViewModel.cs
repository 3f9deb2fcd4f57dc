/*
 * Builds the thank-you page's text from the rating held by the navigation manager, which must
 * already have a CurrentRating when this is constructed. A Good or NotDefined rating gets a
 * centered "sent" header with the body below it. Any other rating folds header and body into one
 * caption label, separated by a blank line, and uses the centered header slot for the RSR offer
 * question instead. A success-colored check icon is shown in either case.
 */
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;

using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.FittingRating
{
    public class FittingRatingThankYouViewModel : MvxViewModel
    {
        private readonly IFittingRatingNavigationManager FittingRatingNavigationManager;

        public FittingRatingThankYouViewModel(IFittingRatingNavigationManager fittingRatingNavigationManager)
        {
            FittingRatingNavigationManager = fittingRatingNavigationManager;

            // The rating is read only once, here, so a change to it after construction leaves the
            // texts as they are.
            if (FittingRatingNavigationManager.CurrentRating.Value == CyveZo.XPlatform.CloudCommonData.RFTRatingsValue.Good ||
                FittingRatingNavigationManager.CurrentRating.Value == CyveZo.XPlatform.CloudCommonData.RFTRatingsValue.NotDefined)
            {
                ThankYouLabel = RosStylingHelper.CreateCenterHeader(new StringsIds("FPRSuccessfullySentHeader"));
                RatingSentText = new LabelViewModel
                {
                    Text = new StringsIds("FPRSuccessfullySentBody"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
            else
            {
                ThankYouLabel = new LabelViewModel
                {
                    Text = new StringsIds("FPRSuccessfullySentHeader") + "\n\n" + new StringsIds("FPRSuccessfullySentBody"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };

                RatingSentText = RosStylingHelper.CreateCenterHeader(new StringsIds("FPROfferRSRQuestion"));
            }

            CheckMarkIcon = new IconViewModel()
            {
                IconName = "con_middle_check_l",
                NormalColor = SharedThemeManager.LightTheme.Success
            };
        }

        public LabelViewModel ThankYouLabel { get; set; }
        public IconViewModel CheckMarkIcon { get; set; }
        public LabelViewModel RatingSentText { get; set; }
    }
}
