/*
 * Three direct-streaming guide screens, each built on the shared header and badge-clearing base,
 * with their labels filled from resource keys by SetUIElements during construction. The
 * incompatible screen is static text. The success and failure screens both listen to the direct
 * streaming manager's preconditions event and replace each other: a false flag turns success into
 * failure, and a true flag turns failure into success. Each of the two attaches its handler in the
 * constructor, re-attaches it on every appearance and detaches it on disappearance, so only a
 * visible screen switches.
 */
using System;
using MvvmCross.Core.ViewModels;
using Gandalf.Helpers;
using Gandalf.Managers.OpenUrlManager;
using Gandalf.ViewModels.Common;
using Resources.HearPlus;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Factories;

namespace Gandalf.ViewModels.Help
{
    /// <summary>
    /// Shown when the phone cannot stream audio directly to the hearing aids; adds a third
    /// paragraph and a compatibility link text to the base two.
    /// </summary>
    public class AshaGuideIncompatibleViewModel : AshaGuideBaseViewModel
    {
        /// <summary>
        /// Extra label beyond the inherited two. SetProperty raises change notification, so a later
        /// reassignment updates the bound view.
        /// </summary>
        private LabelViewModel _paragraph3;

        private LabelViewModel _linkToWeb;
        public LabelViewModel Paragraph3
        {
            get => _paragraph3;
            set => SetProperty(ref _paragraph3, value);
        }
        public LabelViewModel LinkToWeb
        {
            get => _linkToWeb;
            set => SetProperty(ref _linkToWeb, value);
        }


        /// <summary>
        /// The base constructor has already built the header by the time SetUIElements runs, so
        /// every bound property is set before the view first reads it.
        /// </summary>
        public AshaGuideIncompatibleViewModel(IBadgeManager badgeManager) :
            base(badgeManager)
        {
            SetUIElements();
        }

        /// <summary>
        /// All four labels use the light theme's left-aligned body style. The link text is a plain
        /// label here; no command is attached to it in this class.
        /// </summary>
        private void SetUIElements()
        {
            // Only the second paragraph is bolded.
            Paragraph1 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingNotSupported),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            Paragraph2 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingNotSupported2),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            }.Bolded();

            Paragraph3 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingNotSupported3),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            LinkToWeb = new LabelViewModel
            {
                Text = new StringsIds(Keys.DirectStreamingCompatibilityLink),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
        }
    }

    /// <summary>
    /// Shown while direct streaming works; swaps itself for the repair screen when the streaming
    /// preconditions stop holding.
    /// </summary>
    public class AshaGuideSuccessViewModel : AshaGuideBaseViewModel
    {
        /// <summary>
        /// Source of the preconditions event that decides when this screen gives way to the failure
        /// guide.
        /// </summary>
        private readonly IDirectStreamingManager _directStreamingManager;
        private LabelViewModel _paragraph3;
        public LabelViewModel Paragraph3
        {
            get => _paragraph3;
            set => SetProperty(ref _paragraph3, value);
        }


        public AshaGuideSuccessViewModel(IDirectStreamingManager directStreamingManager, IBadgeManager badgeManager) :
            base(badgeManager)
        {
            _directStreamingManager = directStreamingManager ??
                                      throw new ArgumentNullException(nameof(directStreamingManager));

            // The subscription is removed when the view disappears and renewed when it appears
            // again, so a closed screen no longer reacts.
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged += DirectAudioStreamingMenuItemPreconditionsChanged;

            SetUIElements();
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this runs without error even
        /// after ViewDisappeared has already detached it.
        /// </summary>
        ~AshaGuideSuccessViewModel()
        {
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Removing before adding keeps exactly one subscription. The constructor already
            // attached the handler, so on first appearance the -= drops it and the += restores it.
            // Without the -=, the handler would be attached twice, and one false flag would close
            // this screen twice and open two failure guides.
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged += DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Once hidden, a precondition change no longer closes or opens any screen from here.
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        /// <summary>
        /// A true flag keeps this screen; a false one closes it and opens the failure guide. Close
        /// must come first so the two screens do not stack.
        /// </summary>
        private void DirectAudioStreamingMenuItemPreconditionsChanged(object sender, bool isHIConnectedAsAshaSupported)
        {
            // For example, a true flag leaves the screen as it is, while a false flag closes it
            // and shows AshaGuideFailureViewModel.
            if (isHIConnectedAsAshaSupported) return;

            Close(this);
            ShowViewModel<AshaGuideFailureViewModel>();
        }

        /// <summary>
        /// Only the opening paragraph is bold. Its resource key is the same one the failure guide
        /// opens with.
        /// </summary>
        private void SetUIElements()
        {
            Paragraph1 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingSucces1),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            }.Bolded();

            Paragraph2 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingSucces2),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
        }
    }

    /// <summary>
    /// Repair guide: numbered steps plus a Bluetooth settings shortcut; it switches to the success
    /// screen once streaming becomes supported.
    /// </summary>
    public class AshaGuideFailureViewModel : AshaGuideBaseViewModel
    {
        /// <summary>
        /// Used only through the Android-specific interface check in GotoBluetoothSettingsOnClick.
        /// </summary>
        private readonly IOpenUrlManager _openUrlManager;
        private readonly IDirectStreamingManager _directStreamingManager;

        private LabelViewModel _pointNumber1Detail;
        private LabelViewModel _pointNumber2Detail;

        private LabelViewModel _number1;
        private LabelViewModel _number2;
        public ButtonViewModel GotoBluetoothSettingsButton { get; set; }

        public LabelViewModel PointNumber1Detail
        {
            get => _pointNumber1Detail;
            set => SetProperty(ref _pointNumber1Detail, value);
        }

        public LabelViewModel PointNumber2Detail
        {
            get => _pointNumber2Detail;
            set => SetProperty(ref _pointNumber2Detail, value);
        }
        public LabelViewModel Number1
        {
            get => _number1;
            set => SetProperty(ref _number1, value);
        }
        public LabelViewModel Number2
        {
            get => _number2;
            set => SetProperty(ref _number2, value);
        }


        public AshaGuideFailureViewModel(IOpenUrlManager urlManager, IDirectStreamingManager directStreamingManager, IBadgeManager badgeManager) :
            base(badgeManager)
        {
            _openUrlManager = urlManager ?? throw new ArgumentNullException(nameof(urlManager));
            _directStreamingManager = directStreamingManager ?? throw new ArgumentNullException(nameof(directStreamingManager));


            // Same attach, re-attach and detach lifecycle as the success screen, with the opposite
            // trigger.
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged += DirectAudioStreamingMenuItemPreconditionsChanged;

            SetUIElements();
        }

        ~AshaGuideFailureViewModel()
        {
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The -= then += pair keeps a single handler even though the constructor subscribed
            // first.
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged += DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= DirectAudioStreamingMenuItemPreconditionsChanged;
        }

        private void DirectAudioStreamingMenuItemPreconditionsChanged(object sender, bool isHIConnectedAsAshaSupported)
        {
            // Mirror of the success screen's handler: it reacts only when support becomes true.
            if (!isHIConnectedAsAshaSupported) return;

            // Closing before showing keeps the repair and success screens from stacking.
            Close(this);
            ShowViewModel<AshaGuideSuccessViewModel>();
        }

        private void GotoBluetoothSettingsOnClick()
        {
            // The settings shortcut exists only on the Android URL manager; on other platforms the
            // button does nothing.
            if (_openUrlManager is IDroidOpenUrlManager droidOpenURLManager)
            {
                droidOpenURLManager.OpenBluetoothSettings();
            }
        }

        private void SetUIElements()
        {
            // Shares the bold opening paragraph with the success screen; the difference lies in
            // the repair text that follows.
            Paragraph1 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingSucces1),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            }.Bolded();

            // Unlike the success screen, the second paragraph here is a bold heading, and the two
            // step details below it stay in regular weight.
            Paragraph2 = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingRepair0),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            }.Bolded();

            // Step details use the left-aligned body style, while their numbers use the centred
            // style so the digits sit in a column beside the text.
            PointNumber1Detail = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingRepair1),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            PointNumber2Detail = new LabelViewModel
            {
                Text = new StringsIds(Keys.MyCyvezoDirectStreamingRepair2),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            // Fixed step numbers shown as literal text, not looked up through a resource key.
            Number1 = new LabelViewModel
            {
                Text = new StringsIds(string.Empty, "1"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };

            // Number2 pairs with PointNumber2Detail, as Number1 pairs with PointNumber1Detail.
            Number2 = new LabelViewModel
            {
                Text = new StringsIds(string.Empty, "2"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
            // The command always runs GotoBluetoothSettingsOnClick, so on a platform without the
            // Android URL manager the tap is accepted but nothing opens.
            GotoBluetoothSettingsButton = ButtonViewModelFactory.CreateBorderedButton(
                                                                    string.Empty,
                                                                    new StringsIds(Keys.MyCyvezoDirectStreamingBluetoothSettings),
                                                                    new MvxCommand(GotoBluetoothSettingsOnClick),
                                                                    ColorStyles.Dark);

        }
    }
}
