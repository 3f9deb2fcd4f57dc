/*
 * Turns one ProgramInformation into the bindable title, icons and colors of the home screen's
 * center card for the side given by ProgramSide. ReflectState works in two passes: it first
 * chooses title and icons, using a phone or media look when the hearing instrument for that side
 * reports a mix-in state, and otherwise the program's own name and large icon. It then chooses one
 * of three color sets from the connection and mute state. Both passes query the injected program
 * and call managers and the hearing model read in the constructor. CardState records which color
 * set was applied last.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.Managers.CallManager;
using Gandalf.Utils;
using Resources;
using Model;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Home.Cards
{
    /// <summary>
    /// Center program card on the home screen; shows the program, a phone or media card while audio
    /// is mixed in, or a muted look.
    /// </summary>
    public class CenterCardViewModel : MvxViewModel
    {
        /// <summary>
        /// Resource names for icons. MuteIcon replaces the chosen icon only in Muted. PhoneIcon and
        /// MediaIcon are used only while audio is mixed in. TsgXsIcon is the badge shown in the
        /// default path when TSG is enabled for the program.
        /// </summary>
        private const string MuteIcon = "card_mute_l";
        private const string TsgXsIcon = "Icon_tinnitus_s";
        private const string PhoneIcon = "card_phone_l";
        private const string MediaIcon = "card_media_l";

        /// <summary>
        /// Supplies the program name and the favorite, TSG, connection and mute checks that all
        /// decisions here read.
        /// </summary>
        private readonly IProgramManager ProgramManager;
        private readonly ICallManager CallManager;
        /// <summary>
        /// Taken from the Mvx singleton once, but CurrentHearingSystem is read again on every
        /// mix-in check, so the latest system is used.
        /// </summary>
        private readonly IHearingModel HearingModel;

        #region Public Fields

        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public Gandalf.GNColor IconTintColor
        {
            get { return _iconTintColor; }
            set { SetProperty(ref _iconTintColor, value); }
        }

        public Gandalf.GNColor TitleColor
        {
            get { return _titleColor; }
            set { SetProperty(ref _titleColor, value); }
        }

        public Gandalf.GNColor BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetProperty(ref _backgroundColor, value); }
        }

        public Gandalf.GNColor TopIconTintColor
        {
            get { return _topIconTintColor; }
            set { SetProperty(ref _topIconTintColor, value); }
        }

        public string BaseIcon
        {
            get { return _baseIcon; }
            set { SetProperty(ref _baseIcon, value); }
        }

        public string TsgIcon
        {
            get { return _tsgIcon; }
            set { SetProperty(ref _tsgIcon, value); }
        }

        public bool IsUnMuteVisible
        {
            get { return _isUnMuteVisible; }
            set { SetProperty(ref _isUnMuteVisible, value); }
        }

        public IMvxCommand UnMuteCommand
        {
            get { return _unMuteCommand; }
            set { SetProperty(ref _unMuteCommand, value); }
        }

        public bool LeftVolumeLabelVisible
        {
            get { return _leftVolumeLabelVisible; }
            set { SetProperty(ref _leftVolumeLabelVisible, value); }
        }

        public bool RightVolumeLabelVisible
        {
            get { return _rightVolumeLabelVisible; }
            set { SetProperty(ref _rightVolumeLabelVisible, value); }
        }

        public bool CenterVolumeVisible
        {
            get { return _centerVolumeVisible; }
            set { SetProperty(ref _centerVolumeVisible, value); }
        }

        public StringsIds CenterVolume
        {
            get { return _centerVolume; }
            set { SetProperty(ref _centerVolume, value); }
        }

        /// <summary>
        /// Must be set before ReflectState, because the connection, mute and mix-in checks read it.
        /// </summary>
        public ProgramSide ProgramSide { get; set; }
        
        /// <summary>
        /// Plain auto-property, so changing it raises no notification. It is written at the end of
        /// Connected, Muted and Disabled.
        /// </summary>
        public CardState CardState { get; set; }

        private string _icon;
        private string _title;
        private Gandalf.GNColor _iconTintColor;
        private Gandalf.GNColor _titleColor;
        private Gandalf.GNColor _topIconTintColor;
        private Gandalf.GNColor _backgroundColor;
        private string _baseIcon;
        private string _tsgIcon;
        private bool _isUnMuteVisible;
        private IMvxCommand _unMuteCommand;
        private bool _leftVolumeLabelVisible;
        private StringsIds _centerVolume;
        private bool _rightVolumeLabelVisible;
        private bool _centerVolumeVisible;
        #endregion

        #region Constructor

        public CenterCardViewModel(ICallManager callManager, IProgramManager programManager)
        {
            CallManager = callManager;
            ProgramManager = programManager;
            HearingModel = Mvx.GetSingleton<IHearingModel>();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// A null program leaves every property as it was.
        /// </summary>
        public void ReflectState(ProgramInformation pi)
        {

            if (pi == null)
            {
                // Nothing to relect, no program
                return;
            }

            // Titles run before colors because Muted() overwrites Icon with the mute icon.
            SetupTitleAndIcons(pi);

            SetupColors(pi);
        }

        #endregion

        #region Private Methods

        private void SetupTitleAndIcons(ProgramInformation pi)
        {
            // The mix-in check is made fresh here and again while choosing colors. Mix-in replaces
            // the program title even when the side is disconnected, because this check ignores the
            // connection.
            if (IsCurrentSideInMixIn())
            {
                MixInTitleAndIcons(pi);
                return;
            }

            DefaultTitleAndIcons(pi);
        }

        /// <summary>
        /// A phone call takes priority over media streaming when choosing the mix-in title and
        /// icon.
        /// </summary>
        private void MixInTitleAndIcons(ProgramInformation pi)
        {
            if (CallManager.IsInCall)
            {
                Title = Strings.ProgramNameMixInPhoneCall;
                Icon = PhoneIcon;
            }
            else
            {
                Title = Strings.ProgramNameMixInAudioStreaming;
                Icon = MediaIcon;
            }
            // Favorite programs get an extra-small icon derived from their EnvironmentId. Other
            // programs get an empty string, so the view has no favorite badge to show.
            BaseIcon = ProgramManager.IsFavorite(pi) ? ImageResourceFactory.ImageFromEnvironmentID(pi.EnvironmentId, IconSize.IconExtraSmall) : string.Empty;
            // In mix-in the small program icon is shown always, not only when TSG is enabled as in
            // the default case.
            TsgIcon = pi.IconVerySmall;
        }

        private void DefaultTitleAndIcons(ProgramInformation pi)
        {
            // The name comes from the program manager rather than straight from pi.
            Title = ProgramManager.GetProgramInformationName(pi);
            Icon = pi.IconLarge;
            BaseIcon = ProgramManager.IsFavorite(pi) ? ImageResourceFactory.ImageFromEnvironmentID(pi.EnvironmentId, IconSize.IconExtraSmall) : string.Empty;
            TsgIcon = ProgramManager.IsTSGEnabled(pi) ? TsgXsIcon : string.Empty;
        }

        /// <summary>
        /// A disconnected side is drawn with the disabled colors, so CardState reads Disabled.
        /// </summary>
        private void SetupColors(ProgramInformation pi)
        {
            // Connection is tested before mute, so a disconnected side that is also muted gets the
            // Disabled colors. In that case it keeps the program icon, because Muted, the only
            // place that sets the mute icon, is never reached.
            if (ProgramManager.IsConnected(ProgramSide))
            {
                if (ShowMutedCard(pi))
                {
                    Muted();
                }
                else
                {
                    Connected();
                }
            }
            else
            {
                Disabled();
            }
        }

        private void Connected()
        {
            TitleColor = SharedThemeManager.DarkTheme.Background3;
            IconTintColor = SharedThemeManager.DarkTheme.Background3;
            BackgroundColor = SharedThemeManager.DarkTheme.Brand;
            // In all three color sets the top icon tint follows TitleColor. TitleColor must
            // therefore be assigned first.
            TopIconTintColor = TitleColor;

            CardState = CardState.Connected;
        }

        private void Muted()
        {
            TitleColor = SharedThemeManager.DarkTheme.Background;
            // A muted card is the only state whose icon tint differs from its title color: the
            // title uses Background and the icon uses BrandAlternate.
            IconTintColor = SharedThemeManager.DarkTheme.BrandAlternate;
            BackgroundColor = SharedThemeManager.DarkTheme.Element;
            TopIconTintColor = TitleColor;
            // Replaces whatever icon SetupTitleAndIcons chose. Disabled and Connected leave the
            // icon from that step untouched.
            Icon = MuteIcon;

            CardState = CardState.Muted;
        }

        private void Disabled()
        {
            TitleColor = SharedThemeManager.DarkTheme.Background;
            IconTintColor = SharedThemeManager.DarkTheme.Background;
            BackgroundColor = SharedThemeManager.DarkTheme.Element;
            TopIconTintColor = TitleColor;

            CardState = CardState.Disabled;
        }

        /// <summary>
        /// While audio is mixed in on this side, the card never shows as muted.
        /// </summary>
        private bool ShowMutedCard(ProgramInformation pi)
        {
            // Example: a connected side that is muted while media is streaming gives true &&
            // false, which is false. The card then gets the Connected colors together with the
            // media icon and title.
            return ProgramManager.IsMuted(pi, ProgramSide) && !IsCurrentSideInMixIn();
        }

        private bool IsCurrentSideInMixIn()
        {
            // Any mix-in state other than NoMixIn counts as mixed in. Which source is playing is
            // decided separately through CallManager.IsInCall.
            return GetCurrentMixInType() != HIMixInState.NoMixIn;
        }

        /// <summary>
        /// Left and Right read that side; any other ProgramSide uses the instrument with the best
        /// available state.
        /// </summary>
        private HIMixInState GetCurrentMixInType()
        {
            IHearingSystem hearingSystem = HearingModel.CurrentHearingSystem;
            // This NoMixIn start value is always replaced by one of the three branches below.
            HIMixInState mixInType = HIMixInState.NoMixIn;
            if (ProgramSide == ProgramSide.Left)
            {
                mixInType = hearingSystem.HILeft.MixInState;
            }
            else if (ProgramSide == ProgramSide.Right)
            {
                mixInType = hearingSystem.HIRight.MixInState;
            }
            else
            {
                // For a ProgramSide that is neither Left nor Right, the instrument chosen by the
                // hearing system decides. Its mix-in state then applies to the whole card.
                mixInType = hearingSystem.GetHearingInstrumentWithBestAvailableState().MixInState;
            }

            return mixInType;
        }
        #endregion
    }
}
