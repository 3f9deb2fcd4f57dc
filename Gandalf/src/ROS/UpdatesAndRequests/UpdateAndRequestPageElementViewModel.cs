/*
 * Builds one card on the updates-and-requests page from one of four sources: a received RFX
 * package or update, a request flow from RsrRequestCache, a request view model, or a rollback
 * package. Apart from an RsrViewModel without data, each constructor first runs the timestamp
 * Init, either directly, through the private constructor or through the RSRResponseInfo Init. That
 * Init creates the title, status and timestamp labels and the badge for new items, and only then
 * are label texts, icon and Action filled in. Depending on the source, the Action button marks the
 * item read, saves the matching ROSCacheHelper cache and opens a details page, or it starts a
 * retry or rollback flow. IsHot selects the brand border and Button2 font, and IsNew drives the
 * badge and some icons.
 */
using System;
using System.Linq;
using Cloud;
using Gandalf.Classes;
using Gandalf.ViewModels;
using MvvmCross.Platform;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.UpdatesAndRequests;
using Gandalf.ROS.Common;
using Gandalf.ReceiverInEar;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Navigation;
using System.Threading.Tasks;

namespace Gandalf.ROS.UpdatesAndRequests
{
    public class UpdateAndRequestPageElementViewModel : PageElementViewModel
    {
        public IMvxAsyncCommand ShowRftPackageDetailsCommand
        {
            get;
        }

        /// <summary>
        /// Theme colors are read once when the class is first used; the instance field defaults
        /// below take them, so every card starts with the default background, the element border
        /// and the brand color as hot border.
        /// </summary>
        private static readonly GNColor BrandColor = SharedThemeManager.LightTheme.Brand;
        private static readonly GNColor Element = SharedThemeManager.LightTheme.Element;
        private static readonly GNColor backgroundColorDefault = SharedThemeManager.LightTheme.Background;

        private GNColor backgroundColor = backgroundColorDefault;
        private GNColor borderColor = Element;
        private GNColor hotBorderColor = BrandColor;
        private float cornerRadius = 4;
        private float borderWidth = 1;
        private BadgeViewModel badge;
        private LabelViewModel title;
        private LabelViewModel statusText;
        private LabelViewModel timestampText;
        private IconViewModel icon;
        private DialogButtonViewModel action;
        private bool isHot;
        private bool _isNew;
        /// <summary>
        /// fontStyles must stay declared before the font fields that follow, because static
        /// initializers run in textual order and those fields read it.
        /// </summary>
        private static readonly IFontStyles fontStyles = SharedThemeManager.LightTheme.FontStyles;
        private static readonly FontStyle CaptionHeaderLeft = fontStyles.CaptionHeaderLeft;
        private static readonly FontStyle BodyLeft = fontStyles.BodyLeft;
        private static readonly FontStyle Button1 = fontStyles.Button1;
        private static readonly FontStyle Button2 = fontStyles.Button2;
        private static readonly FontStyle BadgeFontStyle = fontStyles.Badge;
        private RFXInfo rfxInfo;
        /// <summary>
        /// RFT statuses treated as finished, which get a read action instead of an install action.
        /// None of them is a package-ready status, so the install and read branches in the RFXInfo
        /// constructor never both run.
        /// </summary>
        private static readonly RFTStatus[] RftReadStatusList = new RFTStatus[]
        {
            RFTStatus.InstalledBySpecialist,
            RFTStatus.InstalledByRoS,
            RFTStatus.ClosedBySpecialist,
            RFTStatus.ClosedByTimeout
        };
        /// <summary>
        /// Drives the two-tap delete of unsent request cards; only the RsrFlow constructor assigns
        /// it together with a DeleteButton.
        /// </summary>
        private UpdateAndRequestCardDeleteState cardDeleteState;
        private ButtonViewModel deleteButton;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Shared start for the RFXInfo and rollback constructors, so the labels exist before those
        /// constructors set their texts. Only constructors chaining here resolve the navigation
        /// service and create ShowRftPackageDetailsCommand; the RsrFlow and RsrViewModel
        /// constructors leave both unset.
        /// </summary>
        private UpdateAndRequestPageElementViewModel(DateTimeOffset timestamp, bool isNew)
        {
            Init(timestamp, isNew);
            _navigationService = Mvx.Resolve<IMvxNavigationService>();
            ShowRftPackageDetailsCommand = new MvxAsyncCommand(DoShowRftPackageDetailsCommand);
        }

        /// <summary>
        /// The chained constructor has already created the labels and stored isNew, which
        /// GetStatusIcon reads for some RFT statuses.
        /// </summary>
        public UpdateAndRequestPageElementViewModel(RFXInfo info, bool isNew) : this(info.ReceivedDate, isNew)
        {
            rfxInfo = info;

            Title.Text = new StringsIds(UITestIDs.RSRTitle, info.Description);
            StatusText.Text = GetStatusText(info);
            TimestampText.Text = new StringsIds(UITestIDs.TimeStamp, GetTimestampText(info.ReceivedDate));
            Icon = GetStatusIcon(info);

            // Only RFT packages get a linked title or an action; an RFU update card keeps the
            // RFXInfo description and its Action stays null.
            if (info.Type == RFXType.RFTPackage)
            {
                // When the package belongs to a known request, the card shows that request's
                // description, or its auto-reply message if the description is null, instead of
                // the package description.
                var linkedRsr = ROSCacheHelper.RsrCache.FindLinkedRsr(info.RSRId);
                if (linkedRsr != null)
                {
                    Title.Text = new StringsIds(UITestIDs.RSRTitle, linkedRsr.RsrData.Description ?? linkedRsr.RsrData.AutoReplyMessage);
                }

                // IsHot is set before the action is built so the button gets the hot border and
                // Button2 font; for example, InstallationPackageReady yields an install button
                // with the brand border.
                if (info.RFTStatus == RFTStatus.InformationalPackageReady || info.RFTStatus == RFTStatus.InstallationPackageReady)
                {
                    IsHot = true;
                    SetRftInstallAction(IsHot);
                }

                // IsHot is still false here because the read statuses exclude the ready ones, so
                // this button gets the plain border and Button1 font. An RFT status in neither
                // list leaves Action null.
                if (RftReadStatusList.Contains(info.RFTStatus))
                {
                    SetRftReadAction(IsHot);
                }
            }
        }

        /// <summary>
        /// A flow that has a response and has not failed is shown like a responded request; any
        /// other flow becomes a Not Sent draft card with Retry and Delete.
        /// </summary>
        public UpdateAndRequestPageElementViewModel(RsrFlow rsr)
        {
            if (rsr.Response != null && rsr.FlowState != RsrFlowState.Failed)
            {
                Init(rsr.Response);
                return;
            }

            // A draft is marked new, and gets a badge, only while its FlowState is New.
            Init(rsr.CreatedDate, isNew: rsr.FlowState == RsrFlowState.New);

            Title.Text = rsr.Title;
            StatusText.Text = new StringsIds(uiTestID: null, text: "Not Sent");
            TimestampText.Text = new StringsIds(UITestIDs.TimeStamp, GetTimestampText(rsr.CreatedDate));
            Icon = GetStatusIcon(RSRStatus.Failed);

            // Retry reopens the request summary page for this flow, identified by its Id.
            var retryAction = new MvvmCross.Core.ViewModels.MvxCommand(() => ShowViewModel<ROS.RSR.SummaryPageViewModel>(
                new PageViewModelInitArguments { FlowId = rsr.Id }));
            Action = CreateAction(retryAction, new StringsIds(uiTestID: null, text: "Retry"), hot: true);
            // Starts Shrinked, so the first tap on Delete only expands the card and the second tap
            // deletes it.
            CardDeleteState = UpdateAndRequestCardDeleteState.Shrinked;

            // The delete label uses the Button2 style with the alert text color and bold weight,
            // matching the alert colors set on the icon and the button states below.
            FontStyle deleteButtonStyle = Button2;
            deleteButtonStyle.TextColor = SharedThemeManager.LightTheme.Alert;
            deleteButtonStyle.Weight = "Bold";
            DeleteButton = new ButtonViewModel
            {
                Click = new MvvmCross.Core.ViewModels.MvxCommand(() =>
                {
                    switch (CardDeleteState)
                    {
                        case UpdateAndRequestCardDeleteState.Hidden:
                        {
                            break;
                        }
                        case UpdateAndRequestCardDeleteState.Shrinked:
                        {
                            CardDeleteState = UpdateAndRequestCardDeleteState.Expanded;
                            break;
                        }
                        case UpdateAndRequestCardDeleteState.Expanded:
                        {
                            // The cache is saved only when the flow was actually present, because
                            // Remove returns false otherwise. The card is then taken off its page,
                            // a step skipped when it is not attached to one.
                            if (ROSCacheHelper.RsrRequestCache.Items.Remove(rsr))
                            {
                                ROSCacheHelper.RsrRequestCache.Save();
                            }

                            if (Page != null)
                            {
                                Page.RemoveChild(this);
                            }
                            break;
                        }
                        default:
                        {
                           // Any state outside the three handled values throws.
                           throw new ArgumentOutOfRangeException();
                        }
                    }
                }),
                Label = new LabelViewModel
                {
                    FontStyle = deleteButtonStyle,
                    Text = new StringsIds(uiTestID: "RosRsrDraftDeleteButtonText")
                },
                Icon = new IconViewModel
                {
                    IconName = "icon_delete_s",
                    NormalColor = SharedThemeManager.LightTheme.Alert,
                    SelectedColor = SharedThemeManager.LightTheme.Alert
                },
                NormalColor = SharedThemeManager.LightTheme.Alert,
                PressedColor = SharedThemeManager.LightTheme.Alert,
                SelectedColor = SharedThemeManager.LightTheme.Alert,
                DisabledColor = SharedThemeManager.LightTheme.Alert,
                DisabledSelectedColor = SharedThemeManager.LightTheme.Alert
            };
        }

        public UpdateAndRequestPageElementViewModel(RsrViewModel rsrVM)
        {
            var rsrData = rsrVM.RsrData;
            // Init dereferences rsrData, so a request without data returns before it and its card
            // stays without labels.
            if (rsrData == null)
            {
                return;
            }

            Init(rsrData);

            // rsrVM.IsNew is checked apart from rsrData.IsNew, which Init already used for the
            // badge; a new responded request gets the badge and the received-mail icon, replacing
            // the icon Init chose.
            if (rsrVM.IsNew && rsrData.Status == RSRStatus.Responded)
            {
                Badge = CreateBadge(new StringsIds(UITestIDs.NoticeIsNew, "!"));
                Icon = new IconViewModel
                {
                    IconName = "ros_mailreceive_s",
                    NormalColor = Element
                };
            }
        }

        public UpdateAndRequestPageElementViewModel(RFXPackageInfo rollbackInfo, string rftId, RfxFlowManager flowMgr, IMvxViewModel launcher) : this(rollbackInfo.CreationTime, false)
        {
            // Rollback cards are never new and always hot, and have no icon or status text. This
            // local holds the chosen PageViewModelAction and is distinct from the Action property.
            var action = PageViewModelAction.Undefined;
            // Only dispenser and restore packages can be rolled back; any other DataType throws
            // before the card is built.
            switch (rollbackInfo.DataType)
            {
                case RfxPackageInfoType.RFTDispenser:
                    Title.Text = new StringsIds(uiTestID: "ROSRollbackDispenserOptionTitleLabel");
                    action = PageViewModelAction.RollBackDispenser;
                    break;
                case RfxPackageInfoType.RFTRestore:
                    Title.Text = new StringsIds(uiTestID: "ROSRollbackPreviousOptionTitleLabel");
                    action = PageViewModelAction.RollBack;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Roll back info must be of type RFTDispenser or RFTRestore");
            }

            TimestampText.Text = new StringsIds(UITestIDs.TimeStamp, GetTimestampText(rollbackInfo.CreationTime));
            Icon = null;

            IsHot = true;
            var installAction = new MvvmCross.Core.ViewModels.MvxCommand(() =>
            {
                // Each tap starts a separate flow under a fresh Guid, and the install page
                // receives that flow's Id as FlowId.
                var flowId = Guid.NewGuid();
                var flow = flowMgr.StartNew(flowId);
                // The flow has to now about its parent, so that it can return to it.
                flow.LauncherParent = launcher;
                flow.ItemType = HIUpdateItemType.RFT;
                flow.RfxId = rftId;
                flow.Action = action;

                // The RFT is looked up in the cache when the button is tapped rather than when the
                // card is built, so the install data reflects the cache at that moment.
                var rft = ROSCacheHelper.RftCache.GetByRftId(rftId);
                flow.InstallData = RftInstallationData.Create(rft);

                var parameters = new PageViewModelInitArguments
                {
                    RfxId = rftId,
                    ItemType = HIUpdateItemType.RFT,
                    InstallAction = action,
                    FlowId = flow.Id,
                };
                ShowViewModel<ROS.InstallRfx.InstallGuideViewModel>(parameters);
            });

            var btnText = new StringsIds(uiTestID: "ROSRollbackChooseButtonLabel");
            Action = CreateAction(installAction, btnText, IsHot);
        }

        /// <summary>
        /// This must run before any label text is set, because it replaces Title, StatusText and
        /// TimestampText with new empty labels. It writes _isNew directly, so no IsNew change is
        /// raised and the badge is created once here.
        /// </summary>
        private void Init(DateTimeOffset timestamp, bool isNew)
        {
            Timestamp = timestamp;
            Title = new LabelViewModel { FontStyle = CaptionHeaderLeft };
            StatusText = new LabelViewModel { FontStyle = BodyLeft };
            TimestampText = new LabelViewModel { FontStyle = BodyLeft };
            _isNew = isNew;

            if (isNew)
            {
                Badge = CreateBadge(new StringsIds(UITestIDs.NoticeIsNew, "!"));
            }
        }

        /// <summary>
        /// Builds a responded-request card; the title falls back to AutoReplyMessage when
        /// Description is null, and the read action is never hot.
        /// </summary>
        private void Init(RSRResponseInfo rsrData)
        {
            Init(rsrData.ReceivedDate, rsrData.IsNew);

            Title.Text = new StringsIds(UITestIDs.RSRTitle, rsrData.Description ?? rsrData.AutoReplyMessage);
            StatusText.Text = rsrData.Status.ToLocalizedString();
            TimestampText.Text = new StringsIds(UITestIDs.TimeStamp, GetTimestampText(rsrData.ReceivedDate));
            Icon = GetStatusIcon(rsrData.Status);

            SetRsrReadAction(false, rsrData.Id, rsrData.HiId, rsrData.BTAddress, rsrData);
        }

        /// <summary>
        /// Returns null for any RFX type other than RFT package or RFU update, which leaves the
        /// status label without text.
        /// </summary>
        private static StringsIds GetStatusText(RFXInfo info)
        {
            switch (info.Type)
            {
                case RFXType.RFTPackage:
                    return info.RFTStatus.ToLocalizedString();
                case RFXType.RFUUpdate:
                    return info.RFUStatus.ToLocalizedString();
                default:
                    return null;
            }
        }

        private static string GetTimestampText(DateTimeOffset timestamp)
        {
            return RosStylingHelper.CreateFormattedDateString(timestamp);
        }

        private IconViewModel GetStatusIcon(RFXInfo info)
        {
            if (info.Type == RFXType.RFTPackage)
            {
                return GetRftStatusIcon(info.RFTStatus);
            }

            return GetRfuStatusIcon(info.RFUStatus);
        }

        /// <summary>
        /// Statuses not listed keep the default update icon. Responded reads IsNew, so this must
        /// run after Init: a new response shows the unread mail icon and an older one the read mail
        /// icon.
        /// </summary>
        private IconViewModel GetStatusIcon(RSRStatus status)
        {
            string iconName = "ros_update_s";
            switch (status)
            {
                case RSRStatus.Sent:
                case RSRStatus.Failed:
                    iconName = "ros_mailsend_s";
                    break;
                case RSRStatus.Responded:
                    iconName = IsNew ? "ros_mail_s" : "ros_readmail_s";
                    break;
                case RSRStatus.Expired:
                    iconName = "ros_mailtime_s";
                    break;
            }
            return new IconViewModel { IconName = iconName, NormalColor = Element };
        }

        /// <summary>
        /// Ready statuses and any unlisted status get the update icon; only ClosedByTimeout depends
        /// on IsNew.
        /// </summary>
        private IconViewModel GetRftStatusIcon(RFTStatus status)
        {
            string iconName;
            switch (status)
            {
                case RFTStatus.InformationalPackageReady:
                case RFTStatus.InstallationPackageReady:
                    iconName = "menu_hearingaidupdate_s";
                    break;
                case RFTStatus.InstalledBySpecialist:
                case RFTStatus.InstalledByRoS:
                case RFTStatus.ClosedBySpecialist:
                    iconName = "ros_readmail_s";
                    break;
                case RFTStatus.ClosedByTimeout:
                    iconName = IsNew ? "ros_mail_s" : "ros_readmail_s";
                    break;
                default:
                    iconName = "menu_hearingaidupdate_s";
                    break;
            }

            return new IconViewModel { IconName = iconName, NormalColor = Element };
        }

        /// <summary>
        /// Every RFU status gets the same update icon.
        /// </summary>
        private static IconViewModel GetRfuStatusIcon(RFUStatus rFUStatus)
        {
            return new IconViewModel { IconName = "ros_update_s", NormalColor = Element }; ;
        }

        /// <summary>
        /// ShowBadge is derived from Badge, so the setter raises both names.
        /// </summary>
        public BadgeViewModel Badge
        {
            get { return badge; }
            set
            {
                badge = value;
                RaisePropertyChanged("Badge");
                RaisePropertyChanged("ShowBadge");
            }
        }

        public LabelViewModel Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public LabelViewModel StatusText
        {
            get { return statusText; }
            set
            {
                statusText = value;
                RaisePropertyChanged("StatusText");
            }
        }

        public LabelViewModel TimestampText
        {
            get { return timestampText; }
            set
            {
                timestampText = value;
                RaisePropertyChanged("TimestampText");
            }
        }

        public IconViewModel Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                RaisePropertyChanged("Icon");
            }
        }

        public DialogButtonViewModel Action
        {
            get { return action; }
            set
            {
                action = value;
                RaisePropertyChanged("Action");
            }
        }

        /// <summary>
        /// Only the IsHot setter notifies ActiveBorderColor; setting BorderColor or HotBorderColor
        /// raises only their own names.
        /// </summary>
        public GNColor ActiveBorderColor => IsHot ? HotBorderColor : BorderColor;

        public GNColor BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
                RaisePropertyChanged("BorderColor");
            }
        }

        public GNColor HotBorderColor
        {
            get
            {
                return hotBorderColor;
            }
            set
            {
                hotBorderColor = value;
                RaisePropertyChanged("HotBorderColor");
            }
        }

        public float CornerRadius
        {
            get
            {
                return cornerRadius;
            }
            set
            {
                cornerRadius = value;
                RaisePropertyChanged("CornerRadius");
            }
        }

        public float BorderWidth
        {
            get
            {
                return borderWidth;
            }
            set
            {
                borderWidth = value;
                RaisePropertyChanged("BorderWidth");
            }
        }

        public GNColor BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        public bool IsHot
        {
            get { return isHot; }
            private set
            {
                isHot = value;
                RaisePropertyChanged("IsHot");
                RaisePropertyChanged("ActiveBorderColor");
            }
        }

        /// <summary>
        /// The action commands use this setter: false also clears the badge, and true creates a new
        /// one.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            private set
            {
                _isNew = value;
                RaisePropertyChanged("IsNew");
                Badge = value ? CreateBadge(new StringsIds(UITestIDs.NoticeIsNew, "!")) : null;
            }
        }

        public bool ShowBadge => Badge != null;

        /// <summary>
        /// Set by Init from the received or creation date; it raises no change notification.
        /// </summary>
        internal DateTimeOffset Timestamp { get; private set; }

        public UpdateAndRequestCardDeleteState CardDeleteState
        {
            get { return cardDeleteState; }
            set { SetProperty(ref cardDeleteState, value); }
        }

        public ButtonViewModel DeleteButton
        {
            get { return deleteButton; }
            set { SetProperty(ref deleteButton, value); }
        }

        /// <summary>
        /// Hot buttons take HotBorderColor and Button2, the others BorderColor and Button1; the
        /// border width comes from this card's BorderWidth.
        /// </summary>
        private DialogButtonViewModel CreateAction(MvxCommand cmd, StringsIds txt, bool hot = false)
        {
            return new DialogButtonViewModel
            {
                BorderColor = hot ? HotBorderColor : BorderColor,
                BorderWidth = BorderWidth,
                Label = new LabelViewModel { FontStyle = hot ? Button2 : Button1, Text = txt },
                Click = cmd
            };
        }

        private BadgeViewModel CreateBadge(StringsIds txt)
        {
            return BadgeViewModel.CreateDefaultInteraction(txt);
        }

        /// <summary>
        /// If AnyErrorInHI reports an error, the command only shows the error dialog and the card
        /// stays new. Otherwise it marks both the card and rfxInfo read, saves the RFT cache so the
        /// read state persists, then opens RFTDetailsViewModel with the RFT id.
        /// </summary>
        private void SetRftInstallAction(bool isHot)
        {
            var installAction = new MvvmCross.Core.ViewModels.MvxCommand(() =>
                            {
                                if (AnyErrorInHI())
                                {
                                    ShowInstallationErrorDialog();
                                    return;
                                }

                                // Chained assignment: rfxInfo.IsNew is set to false first, then
                                // the same false goes through the IsNew setter, which drops the
                                // badge.
                                IsNew = rfxInfo.IsNew = false;
                                ROSCacheHelper.RftCache.Save();
                                ShowViewModel<RFTDetailsViewModel>(new { rftId = rfxInfo.RFTID });
                            });
            var btnText = new StringsIds(uiTestID: "ROSGeneralInstallActionButtonTitle");
            Action = CreateAction(installAction, btnText, isHot);
        }

        /// <summary>
        /// Same as the install command but without the error check; it is used for finished RFTs.
        /// </summary>
        private void SetRftReadAction(bool isHot)
        {
            var installAction = new MvvmCross.Core.ViewModels.MvxCommand(() =>
            {
                IsNew = rfxInfo.IsNew = false;
                ROSCacheHelper.RftCache.Save();
                ShowViewModel<RFTDetailsViewModel>(new { rftId = rfxInfo.RFTID });
            });
            var btnText = new StringsIds(uiTestID: "ROSGeneralReadActionButtonTitle");
            Action = CreateAction(installAction, btnText, isHot);
        }

        /// <summary>
        /// rsrData may be null, and then only the card's IsNew is cleared before the RSR cache is
        /// saved; the three ids are captured for the details page.
        /// </summary>
        private void SetRsrReadAction(bool isHot, string rsrId, string hiId, string btAddress, RSRResponseInfo rsrData)
        {
            var showDetailsAction = new MvvmCross.Core.ViewModels.MvxCommand(() =>
            {
                if (rsrData != null)
                {
                    rsrData.IsNew = false;
                }
                IsNew = false;
                ROSCacheHelper.RsrCache.Save();
                ShowViewModel<RSRDetailsViewModel>(new
                {
                    rsrId,
                    hiId,
                    btAddress
                });
            });

            var btnText = new StringsIds(uiTestID: "ROSGeneralReadActionButtonTitle");
            Action = CreateAction(showDetailsAction, btnText, isHot);
        }

        /// <summary>
        /// True only when a side is reported (Left, Right or Both) and ErrorState is NotOk. For
        /// example, HiSide Left with NotOk gives true, HiSide Left with any other state gives
        /// false, and so does NotOk with any other side.
        /// </summary>
        private bool AnyErrorInHI()
        {
            var rieStatus = Mvx.Resolve<IReceiverInEarManager>().CurrentRieStatus;
            return (rieStatus.HiSide == RieErrorSide.Left
                     || rieStatus.HiSide == RieErrorSide.Right
                     || rieStatus.HiSide == RieErrorSide.Both)
                     && rieStatus.ErrorState == RieErrorState.NotOk;
        }

        /// <summary>
        /// Shows the RFT error dialog with a single OK button that closes it.
        /// </summary>
        private void ShowInstallationErrorDialog()
        {
            var okButton = DialogViewModelInitArguments.CreateDefaultButton
                           (new StringsIds(uiTestID: "ROSNewRSRButtonOk"), null, isCloseButton: true);
            DialogViewModel.ShowDialog(new StringsIds(uiTestID: "RieNotificationRftErrorTitle"), 
                                       new StringsIds(uiTestID: "RieNotificationRftErrorBody"), new[] { okButton }, UITestIDs.DialogBoxRieNotificationRftError);
        }

        private async Task DoShowRftPackageDetailsCommand()
        {
        }
    }
}
