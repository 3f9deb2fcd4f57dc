/*
 * Builds the label, button and command models for a guide screen with two sections, tips and
 * accessibility shortcut steps, each with three numbered items. The base class sets the page
 * header, section titles, body texts, accessibility numbers, read-more button, close command and
 * close button. The derived class adds the tip numbers and the version-specific item texts for
 * both sections. The base constructor runs first, so the derived setup can use the protected font
 * styles that field initialisers have already set. The read-more command opens a fixed web page
 * through the resolved URL manager.
 */
using Resources.HearPlus;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.Managers.OpenUrlManager;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Help
{
    public class MfiGuideBaseViewModel : MvxViewModel
    {
        public LabelViewModel PageHeader { get; set; }

        public LabelViewModel TipsTitle { get; set; }

        public LabelViewModel TipsBodyText { get; set; }

        /// <summary>
        /// TipsLabel1 to TipsLabel3 and AccessiblityLabel1 to AccessiblityLabel3 stay null in this
        /// class; MfiGuideIos12ViewModel assigns them.
        /// </summary>
        public LabelViewModel TipsLabel1 { get; set; }

        public LabelViewModel TipsLabel2 { get; set; }

        public LabelViewModel TipsLabel3 { get; set; }
        /// <summary>
        /// The button carries only a label; its action is ReadMoreLaunchCommand, which is bound
        /// separately.
        /// </summary>
        public ButtonViewModel ReadMoreButton { get; set; }

        public MvxCommand ReadMoreLaunchCommand { get; set; }

        public LabelViewModel AccessiblityTitle { get; set; }

        public LabelViewModel AccessiblityBodyText { get; set; }
        public LabelViewModel AccessiblityNumberLabel1 { get; set; }

        public LabelViewModel AccessiblityNumberLabel2 { get; set; }


        public LabelViewModel AccessiblityNumberLabel3 { get; set; }

        public LabelViewModel AccessiblityLabel1 { get; set; }

        public LabelViewModel AccessiblityLabel2 { get; set; }

        public LabelViewModel AccessiblityLabel3 { get; set; }

        /// <summary>
        /// The close button gets only a UI test id, and closing happens through this command.
        /// </summary>
        public IMvxCommand CloseViewCommand { get; private set; }

        public ButtonViewModel CloseButton { get; set; }

        /// <summary>
        /// Field initialisers run before the constructor calls Setup, so these styles are ready for
        /// both the base and the derived setup.
        /// </summary>
        protected FontStyle _bodyLeft = SharedThemeManager.LightTheme.FontStyles.BodyLeft;

        protected FontStyle _bodyLeftBolded = SharedThemeManager.LightTheme.FontStyles.BodyLeft.Bolded();

        protected FontStyle _captionHeaderLeft = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft;

        protected FontStyle _headerCenterBolded = SharedThemeManager.LightTheme.FontStyles.HeaderCenter.Bolded();

        protected FontStyle _SmartButtonLeft = SharedThemeManager.LightTheme.FontStyles.SmartButtonLeft;

        /// <summary>
        /// The derived class has its own private Setup, which is a separate method and not an
        /// override, so both run, the base one first.
        /// </summary>
        public MfiGuideBaseViewModel()
        {
            Setup();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        private void Setup()
        {
            PageHeader = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoMenuTitleTipsForIphone),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter
            };
            TipsTitle = new LabelViewModel
            {
                Text = new StringsIds(Keys.TipsForIphoneTitle),
                FontStyle = _captionHeaderLeft
            };
            TipsBodyText = new LabelViewModel
            {
                Text = new StringsIds(Keys.TipsForIphoneBodyText),
                FontStyle = _bodyLeft
            };

            ReadMoreButton = new ButtonViewModel
            {
                Label = new LabelViewModel
                {
                    Text = new StringsIds(Keys.TipsForIphoneReadMore),
                    FontStyle = _SmartButtonLeft
                }
            };

            AccessiblityTitle = new LabelViewModel
            {
                Text = new StringsIds(Keys.AccessibilityShortCutTitle),
                FontStyle = _bodyLeftBolded
            };

            AccessiblityBodyText = new LabelViewModel
            {
                Text = new StringsIds(Keys.AccessibilityShortCutBodyText),
                FontStyle = _bodyLeft
            };
            // Each number passes a null key with literal text instead of a resource key, so it is
            // not localised.
            AccessiblityNumberLabel1 = new LabelViewModel
            {
                Text = new StringsIds(null, "1"),
                FontStyle = _headerCenterBolded
            };
            AccessiblityNumberLabel2 = new LabelViewModel
            {
                Text = new StringsIds(null, "2"),
                FontStyle = _headerCenterBolded
            };
            AccessiblityNumberLabel3 = new LabelViewModel
            {
                Text = new StringsIds(null, "3"),
                FontStyle = _headerCenterBolded
            };

            CloseViewCommand = new MvxCommand(() => Close(this));

            CloseButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceCheckListCloseButton
            };
            // The URL manager is resolved when the command executes, not at construction, so it
            // only needs to be registered by the time the button is used.
            ReadMoreLaunchCommand = new MvxCommand(
                () => Mvx.Resolve<IOpenUrlManager>().OpenUrl("https://support.apple.com/HT201466"));
        }
    }

    /// <summary>
    /// Supplies the numbered tip labels and the step texts for both sections, reusing the base font
    /// styles.
    /// </summary>
    public class MfiGuideIos12ViewModel : MfiGuideBaseViewModel
    {
        public LabelViewModel TipsNumberLabel1 { get; set; }

        public LabelViewModel TipsNumberLabel2 { get; set; }

        public LabelViewModel TipsNumberLabel3 { get; set; }

        public MfiGuideIos12ViewModel()
        {
            Setup();
        }

        /// <summary>
        /// Runs after the base constructor's Setup and assigns only the properties the base leaves
        /// null.
        /// </summary>
        private void Setup()
        {
            TipsNumberLabel1 = new LabelViewModel
            {
                Text = new StringsIds(null, "1"),
                FontStyle = _headerCenterBolded
            };

            TipsNumberLabel2 = new LabelViewModel
            {
                Text = new StringsIds(null, "2"),
                FontStyle = _headerCenterBolded
            };

            TipsNumberLabel3 = new LabelViewModel
            {
                Text = new StringsIds(null, "3"),
                FontStyle = _headerCenterBolded
            };

            TipsLabel1 = new LabelViewModel
            {
                Text = new StringsIds(Keys.TipsForIphoneIOS12GuidanceItem1),
                FontStyle = _bodyLeft
            };
            TipsLabel2 = new LabelViewModel
            {
                Text = new StringsIds(Keys.TipsForIphoneIOS12GuidanceItem2),
                FontStyle = _bodyLeft
            };
            TipsLabel3 = new LabelViewModel
            {
                Text = new StringsIds(Keys.TipsForIphoneIOS12GuidanceItem3),
                FontStyle = _bodyLeft
            };
            AccessiblityLabel1 = new LabelViewModel
            {
                Text = new StringsIds(Keys.AccessibilityIOS12GuidanceItem1),
                FontStyle = _bodyLeft
            };
            AccessiblityLabel2 = new LabelViewModel
            {
                Text = new StringsIds(Keys.AccessibilityIOS12GuidanceItem2),
                FontStyle = _bodyLeft
            };
            AccessiblityLabel3 = new LabelViewModel
            {
                Text = new StringsIds(Keys.AccessibilityIOS12GuidanceItem3),
                FontStyle = _bodyLeft
            };
        }
    }
}
