/*
 * Base view model for a guide screen that shows two paragraphs under a light header with a
 * left-aligned back button that closes the screen. The constructor requires a badge manager and
 * builds the header. Each time the view appears, the count under the direct audio streaming badge
 * key is reset to zero, so visiting the screen clears that badge.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Resources.HearPlus;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Help
{
    public class AshaGuideBaseViewModel : BaseViewModel
    {
        private readonly IBadgeManager _badgeManager;

        public HeaderViewModel HeaderControl { get; set; }

        private LabelViewModel _paragraph1;

        public LabelViewModel Paragraph1
        {
            get => _paragraph1;
            set => SetProperty(ref _paragraph1, value);
        }

        private LabelViewModel _paragraph2;

        public LabelViewModel Paragraph2
        {
            get => _paragraph2;
            set => SetProperty(ref _paragraph2, value);
        }

        /// <summary>
        /// Protected, so only subclasses construct it; they are expected to fill Paragraph1 and
        /// Paragraph2.
        /// </summary>
        protected AshaGuideBaseViewModel(IBadgeManager badgeManager)
        {
            // Fails at construction instead of at the first ViewAppeared, which is where the
            // manager is used.
            _badgeManager = badgeManager ?? throw new ArgumentNullException(nameof(badgeManager));

            HeaderControl = HeaderViewModelFactory.CreateHeader(new StringsIds(Keys.MyCyvezoLearningMenuTitleDirectStreaming),
                                                                     ColorStyles.Light)
                                                                     .AddButton(
                                                                     new StringsIds(),
                                                                     new MvxCommand(GoBack),
                                                                     Alignment.Left);
            // The button is created with a default StringsIds and no label key, so this icon is
            // what identifies it; it is reached as the first entry of ButtonList.
            HeaderControl.ButtonList.FirstOrDefault().Icon.IconName = "icon_arrow_back_m";
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Runs after the base handling on every appearance, not only the first, so the badge
            // is cleared again on return visits.
            ResetDirectAudioStreamingBadge();
        }

        void GoBack()
        {
            Close(this);
        }

        void ResetDirectAudioStreamingBadge()
        {
            _badgeManager.SetCount(0, BadgeManager.DirectAudioStreamingCountKey);
        }
    }
}
