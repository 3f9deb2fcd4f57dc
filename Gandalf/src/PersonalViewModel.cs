/*
 * Builds the profile screen's menu as a tree of three groups (hearing aid, learning and assist)
 * and rebuilds the whole tree whenever a cloud, consent, demo mode, badge, streaming, permission
 * or instrument event fires. The constructor subscribes to hearing-system, fitting-rating and
 * permission events and hooks the left and right instruments of the current hearing system.
 * InitMenu must run next: it subscribes the menu-precondition events and builds the first tree.
 * Each rebuild assigns a new tree to Menu, and only the live assistance checklist item is kept and
 * reused across rebuilds. The consent flow runs through a command whose can-execute answer is a
 * static flag shared by all instances, and Dispose removes the event handlers.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.Managers.BondManager;
using Gandalf.Managers.VoipManager;
using Gandalf.Nudging;
using Gandalf.ROS.Common;
using Gandalf.ROS.RFU;
using Gandalf.ROS.RSR;
using Gandalf.ROS.UpdatesAndRequests;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.FittingRating;
using Gandalf.ViewModels.Help;
using Gandalf.ViewModels.Nudging;
using Gandalf.ViewModels.OpenTok;
using Gandalf.ViewModels.UpdatesAndRequests;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Platform = Plugin.DeviceInfo.Abstractions.Platform;
using Cloud;
using Model.Consent;
using Persistence;
using CyveZo.App.Tracking;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Resources;
using Xamarin.Essentials;

#endregion

namespace Gandalf
{
    using Model;
    using PermissionStatus = Xamarin.Essentials.PermissionStatus;

    /// <summary>
    /// Implements IDisposable because the hearing model, permissions, cloud, badge and streaming
    /// managers and the static DemoModeHelper hold delegates to this instance's handlers until they
    /// are removed.
    /// </summary>
    public class PersonalViewModel : MvxViewModel, IDisposable
    {

        private readonly IConsentManager _consentManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly ICloudManager _cloudManager;
        private readonly IFittingRatingRepository _fittingRatingRepository;
        private readonly INudgingManager _nudgingManager;
        private readonly IHearingModel _hearingModel;
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly ITracker _tracker;
        /// <summary>
        /// Optional. When null, ShouldDisplayDirectAudioStreamingMenuItem returns false, so the
        /// streaming item is never built.
        /// </summary>
        private readonly IDirectStreamingManager _directStreamingManager;
        private readonly IBadgeManager _badgeManager;
        /// <summary>
        /// Optional. When null, the Android phone-account and answer-call checks in
        /// UpdateLiveAssistanceCheckListMenuItem are skipped.
        /// </summary>
        private readonly IDroidVoipCallingPrepManager _droidVoipCallingPrepManager;
        /// <summary>
        /// Not readonly because CurrentHearingSystemChanged replaces it. Every menu check reads the
        /// instruments of the system stored here.
        /// </summary>
        private IHearingSystem _hearingSystem;
        private readonly ICommand _startConsentFlowCommand;

        /// <summary>
        /// Static, so every instance shares it. CreateCloudAvailabilityNoneMenuItem sets it to
        /// true, and StartConsentFlow clears it while the flow runs. CanStartConsentFlow returns
        /// it.
        /// </summary>
        private static bool _isConsentRequired;
        private MenuViewModel _menu;

        /// <summary>
        /// Replaced on every rebuild. It is kept in a field so that location-permission changes
        /// update the badge of the item in the current tree.
        /// </summary>
        private MenuItemViewModel _findMyHearingAidMenuItem;
        /// <summary>
        /// Replaced on every rebuild in which the streaming item is shown. Older trees keep their
        /// own instance.
        /// </summary>
        private MenuItemViewModel _directAudioStreamingMenuItem;
        /// <summary>
        /// Created once, either here in the assist builder or in
        /// UpdateLiveAssistanceCheckListMenuItem, and then reused by every later rebuild.
        /// </summary>
        private MenuItemViewModel _liveAssistanceChecklistMenuItem;

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<PersonalViewModel>();
        /// <summary>
        /// Guard for Dispose(bool), so the handlers are removed at most once.
        /// </summary>
        private bool isDisposed;
        
        /// <summary>
        /// Each required dependency throws ArgumentNullException when null. The tracker, the VoIP
        /// prep manager and the streaming manager are stored as given and may be null.
        /// </summary>
        public PersonalViewModel(INudgingManager nudgingManager,
                                 IHearingModel hearingModel,
                                 IConsentManager consentManager,
                                 IPersistenceManager persistenceManager,
                                 ICloudManager cloudManager,
                                 IFittingRatingRepository fittingRatingRepository,
                                 ICrossPlatformPermissions crossPlatformPermissions,
                                 IBadgeManager badgeManager,
                                 ITracker tracker,
                                 IDroidVoipCallingPrepManager droidVoipCallingPrepManager = null,
                                 IDirectStreamingManager directStreamingManager = null)
        {
            _nudgingManager = nudgingManager ?? throw new ArgumentNullException(nameof(nudgingManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _consentManager = consentManager ?? throw new ArgumentNullException(nameof(consentManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _fittingRatingRepository = fittingRatingRepository ?? throw new ArgumentNullException(nameof(fittingRatingRepository));
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            _badgeManager = badgeManager ?? throw new ArgumentNullException(nameof(badgeManager));
            _droidVoipCallingPrepManager = droidVoipCallingPrepManager;
            _tracker = tracker;
            _directStreamingManager = directStreamingManager;

            // The can-execute delegate reads the static flag each time it is queried.
            _startConsentFlowCommand = new MvxCommand(async () => { await StartConsentFlow(); }, CanStartConsentFlow);

            // Runs before any menu is built, so _hearingSystem is set by the time InitMenu calls
            // the builders that dereference it.
            AttachToHearingSystem(hearingModel.CurrentHearingSystem);

            _hearingModel.CurrentHearingSystemChanged += CurrentHearingSystemChanged;

            Header = HeaderViewModelFactory.CreateHeader(new StringsIds(nameof(Strings.MyBrandnameHearingAidMenuTitleProfile)), ColorStyles.Light);
            // Hides the demo mode indicator in this screen's header.
            Header.DemoModeViewModel.ForceHidden();

            // A submitted rating leads to a rebuild outside demo mode, so CanRateFitting is
            // evaluated again.
            _fittingRatingRepository.FittingRatingSubmitted += OnFittingRatingSubmitted;

            // Location permission changes only refresh the find-my-hearing-aid badge. Any other
            // permission change refreshes the live assistance badge.
            _crossPlatformPermissions.OnLocationPermissionsChanged += OnLocationPermissionsChanged;
            _crossPlatformPermissions.OnPermissionChanged += OnPermissionChanged;
        }

        private void OnPermissionChanged(object sender, PermissionChangedEventArgs e)
        {
            // Refreshes the live assistance badge. Camera, microphone or phone permission may have
            // changed.
            UpdateLiveAssistanceCheckListMenuItem();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Checks the live assistance permissions again each time the view appears, in addition
            // to the permission-change events.
            UpdateLiveAssistanceCheckListMenuItem();
        }

        /// <summary> Implementation of IDisposable. Do not make this method virtual. A derived class should not be able to override this method. </summary> 
        public void Dispose()
        {
            // The finalizer will not run after this call, so Dispose(false) is never reached for
            // an object that was disposed explicitly.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary> Protected implementation of Dispose pattern. </summary> 
        /// <param name="disposing"> true: safe to free managed resources </param>
        protected void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (isDisposed)
                return;

            // Handlers are removed only on the explicit Dispose path. The finalizer passes false
            // and only sets the flag, since the objects it would touch may already be finalized.
            if (disposing)
            {
                // Free any other managed objects here.
                _hearingModel.CurrentHearingSystemChanged -= CurrentHearingSystemChanged;
                // DetachFromHearingSystem ignores null, so this is harmless if no system was
                // attached.
                DetachFromHearingSystem(_hearingSystem);
                _fittingRatingRepository.FittingRatingSubmitted -= OnFittingRatingSubmitted;
                _crossPlatformPermissions.OnLocationPermissionsChanged -= OnLocationPermissionsChanged;
                _crossPlatformPermissions.OnPermissionChanged -= OnPermissionChanged;
                _badgeManager.TotalChanged -= BadgeManagerOnTotalChanged;
                // InitMenu adds these three only when the cloud is not disabled. Removing a
                // handler that was never added has no effect.
                _cloudManager.Consent.CloudAvailabilityChanged -= OnMenuPreconditionChanged;
                _cloudManager.Register.AppRegisteredInCloud -= OnMenuPreconditionChanged;
                _cloudManager.Register.TeleAudiologyStatusChanged -= OnMenuPreconditionChanged;
                DemoModeHelper.IsInDemoModeChanged -= OnMenuPreconditionChanged;
                _badgeManager.TotalChanged -= BadgeManagerOnTotalChanged;
                if (_directStreamingManager != null)
                {
                    _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged -= OnDirectAudioStreamingPreconditionsChanged;
                }
            }

            // Set on both paths, so a later explicit Dispose after the finalizer path removes
            // nothing.
            isDisposed = true;
        }

        ~PersonalViewModel()
        {
            // Runs only if Dispose was never called. It only marks the instance as disposed.
            Dispose(false);
        }

        /// <summary>
        /// Must be called after construction: Menu stays null until it runs. Calling it twice adds
        /// every handler twice, and each event then rebuilds the menu twice.
        /// </summary>
        public void InitMenu()
        {
            // With the cloud disabled, cloud availability and registration events are never
            // subscribed, and the assist group skips its cloud items as well.
            if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                _cloudManager.Consent.CloudAvailabilityChanged += OnMenuPreconditionChanged;
                _cloudManager.Register.AppRegisteredInCloud += OnMenuPreconditionChanged;
                _cloudManager.Register.TeleAudiologyStatusChanged += OnMenuPreconditionChanged;
            }
            
            DemoModeHelper.IsInDemoModeChanged += OnMenuPreconditionChanged;
            _badgeManager.TotalChanged += BadgeManagerOnTotalChanged;

            if (_directStreamingManager != null)
            {
                _directStreamingManager.DirectAudioStreamingMenuItemPreconditionsChanged += OnDirectAudioStreamingPreconditionsChanged;
            }

            // Assigned before CreateRootMenu because the nudging archive and iPhone guide items
            // pass Parameters.ViewModel when they are created.
            Parameters.ViewModel = this;
            Menu = CreateRootMenu();
        }

        private void OnFittingRatingSubmitted(object sender, EventArgs e)
        {
            RemoveFittingRatingMenu();
        }

        private void OnMenuPreconditionChanged(object sender, EventArgs e)
        {
            // Cloud availability, app registration, tele-audiology status and demo mode changes
            // all lead to the same full rebuild.
            UpdateMenu();
        }

        private void OnDirectAudioStreamingPreconditionsChanged(object sender, bool e)
        {
            // The bool argument is ignored. Any change in streaming preconditions rebuilds
            // everything.
            UpdateMenu();
        }

        private void BadgeManagerOnTotalChanged(object sender, EventArgs e)
        {
            // Badge totals are read only while items are created, so a total change is shown only
            // through a rebuild.
            UpdateMenu();
        }

        /// <summary>
        /// Replaces the whole tree instead of updating items. Item state from the old tree does not
        /// carry over, except for the cached live assistance item.
        /// </summary>
        public void UpdateMenu()
        {
            Menu = CreateRootMenu();
        }

        /// <summary>
        /// Groups are always ordered hearing aid, learning, assist. The assist group is appended
        /// only when it holds at least one item.
        /// </summary>
        private MenuViewModel CreateRootMenu()
        {
            // create sections
            MenuItemGroupViewModel hearingAidMenuItemGroup = CreateHearingAidMenuItemGroup();
            MenuItemGroupViewModel learningMenuItemGroups = CreateLearningItemGroup();
            MenuItemGroupViewModel cyveZoAssistMenuItemGroups = CreateCyvezoAssistMenuItemGroup();

            // create root menu
            var rootMenu = new MenuViewModel(_tracker)
            {
                Groups = new ObservableCollection<MenuItemGroupViewModel>
                {
                    // add section to root menu
                    hearingAidMenuItemGroup,
                    // add section to root menu
                    learningMenuItemGroups,
                }
            };

            // add section only if menus are defined
            if (cyveZoAssistMenuItemGroups.Items.Any())
            {
                rootMenu.Groups.Add(cyveZoAssistMenuItemGroups);
            }

            return rootMenu;
        }

        /// <summary>
        /// The group holds only the find-my-hearing-aid item. Its "!" badge is always created, and
        /// only ShowBadge is toggled later.
        /// </summary>
        private MenuItemGroupViewModel CreateHearingAidMenuItemGroup()
        {
            // create section
            var menuGroup = new MenuItemGroupViewModel
            {
                HeaderText = new StringsIds(nameof(Strings.MyCyvezoSectionHeaderHearingAid)),
                Items = new ObservableCollection<MenuSimpleItemViewModel>()
            };

            // Stored before the permission check below so that UpdateFindMyHearingAidMenuItem
            // finds the new instance.
            _findMyHearingAidMenuItem = new MenuItemViewModel(typeof(FinderViewModel))
            {
                Text = new StringsIds(nameof(Strings.MyCyvezoHearingAidMenuTitleFindMyHearingAid)),
                ImageSource = ImageSourceNames.MyCyvezo_HearingAidFindMyHearingAidMenuTitle,
                Badge = BadgeViewModel.CreateDefaultInteraction("!")
            };

            menuGroup.Items.Add(_findMyHearingAidMenuItem);

            // The returned Task is not awaited. ShowBadge is set when the LocationAlways check
            // completes, possibly after this group has been returned and assigned to Menu.
            UpdateFindMyHearingAidMenuItem();

            return menuGroup;
        }

        /// <summary>
        /// The help and nudging-archive items are always present. The streaming item and then the
        /// iPhone guide item are appended only when their checks pass.
        /// </summary>
        private MenuItemGroupViewModel CreateLearningItemGroup()
        {
            var learningMenuItemGroup = new MenuItemGroupViewModel
            {
                HeaderText = new StringsIds(nameof(Strings.MyCyvezoSectionHeaderLearning))
            };

            learningMenuItemGroup.Items = new ObservableCollection<MenuSimpleItemViewModel>
            {
                new MenuItemViewModel(typeof(HelpViewModel))
                {
                    Text = new StringsIds(nameof(Strings.MyCyvezoLearningMenuTitleApp)),
                    ImageSource = ImageSourceNames.MyCyvezo_LearningAppMenuTitle,
                    AccessoryType = MenuItemAccessoryType.NavigationArrow
                },
                new MenuItemViewModel(typeof(NudgingArchiveViewModel), Parameters.ViewModel)
                {
                    Text = new StringsIds(nameof(Strings.MyMenuNudgingTipsText)),
                    ImageSource = ImageSourceNames.MyCyvezo_LearningGuidingTipsMenuTitle,
                    AccessoryType = MenuItemAccessoryType.NavigationArrow
                },

            };

            // False in demo mode or when no streaming manager was injected.
            if (ShouldDisplayDirectAudioStreamingMenuItem())
            {
                _directAudioStreamingMenuItem = CreateDirectAudioStreamingMenuItem();

                learningMenuItemGroup.Items.Add(_directAudioStreamingMenuItem);
                // Must follow the assignment above, because it writes to the field just set.
                UpdateDirectAudioStreamingBadgeVisibility();
            }

            if (ShouldDisplayMfiGuideMenuItem())
            {
                learningMenuItemGroup.Items.Add(CreateMfiGuideMenuItem());
            }

            return learningMenuItemGroup;
        }

        /// <summary>
        /// All four conditions must hold. Demo mode and platform are checked first, so on Android
        /// neither the hearing system nor the IConnectionManager singleton is queried.
        /// </summary>
        private bool ShouldDisplayMfiGuideMenuItem()
        {
            if (DemoModeHelper.IsInDemoMode)
            {
                return false;
            }

            if (CrossDeviceInfo.Current.Platform != Platform.iOS)
            {
                return false;
            }

            // The app must know paired instruments, and the line below also requires them paired
            // at the OS level. Either alone hides the item.
            if (!_hearingSystem.AnyPairedHearingInstruments())
            {
                return false;
            }

            if (!Mvx.GetSingleton<IConnectionManager>().AnyHearingInstrumentsPairedAtOSLevel())
            {
                return false;
            }

            return true;
        }

        private MenuItemViewModel CreateMfiGuideMenuItem()
        {
            // Takes the major number of the system version string: "12.4.1" splits to "12", giving
            // 12. A non-numeric first part makes Convert.ToInt16 throw FormatException. Nothing in
            // this class catches it, so the learning group build fails.
            var requiredOSVersion = Convert.ToInt16(Mvx.GetSingleton<IAppInfo>().AppSystemVersion.Split(new char[] { '.' })[0]);
            MenuItemViewModel mfiGuideMenuItem;

            // Below 13, for example 12, the iOS 12 guide is used. Version 13 and above, for
            // example "13.0" or "14.2", get the iOS 13 guide. Both items share the same text and
            // icon.
            if (requiredOSVersion < 13)
            {
                mfiGuideMenuItem = new MenuItemViewModel(typeof(MfiGuideIos12ViewModel), Parameters.ViewModel)
                {
                    Text = new StringsIds(nameof(Strings.MyCyvezoMenuTitleTipsForIphone)),
                    ImageSource = ImageSourceNames.MyCyvezo_MfiGuide
                };
            }
            else
            {
                mfiGuideMenuItem = new MenuItemViewModel(typeof(MfiGuideIos13ViewModel), Parameters.ViewModel)
                {
                    Text = new StringsIds(nameof(Strings.MyCyvezoMenuTitleTipsForIphone)),
                    ImageSource = ImageSourceNames.MyCyvezo_MfiGuide
                };
            }

            return mfiGuideMenuItem;
        }

        private bool ShouldDisplayDirectAudioStreamingMenuItem()
        {
            // With a null manager, the ?. operator yields null, and null == true is false. So the
            // item is hidden without any call being made.
            return !DemoModeHelper.IsInDemoMode && _directStreamingManager?.IsHearingSystemSupportingStreaming() == true;
        }

        /// <summary>
        /// Picks the navigation target from three checks and starts from AshaGuideFailureViewModel.
        /// Hearing system supported but device not gives Incompatible. Both supported and the aids
        /// bonded as ASHA gives Success. Both supported but not bonded gives Failure. Any other
        /// combination keeps the Failure default.
        /// </summary>
        private MenuItemViewModel CreateDirectAudioStreamingMenuItem()
        {
            // Callers guard with ShouldDisplayDirectAudioStreamingMenuItem, which returns false
            // for a null manager, so this throws only when called without that guard.
            if (_directStreamingManager == null)
            {
                throw new InvalidOperationException("Cannot create Direct Audio Streaming menu as the _directStreamingManager is null");
            }

            Type menuType = typeof(AshaGuideFailureViewModel);

            if (_directStreamingManager.IsHearingSystemSupportingStreaming() && !_directStreamingManager.IsMobileDeviceSupportingStreaming())
            {
                menuType = typeof(AshaGuideIncompatibleViewModel);
            }
            else if (_directStreamingManager.IsMobileDeviceSupportingStreaming()
                     && _directStreamingManager.IsHearingSystemSupportingStreaming()
                     && _directStreamingManager.IsHearingAidsBondedAsAsha())
            {
                menuType = typeof(AshaGuideSuccessViewModel);
            }
            else if (_directStreamingManager.IsMobileDeviceSupportingStreaming()
                     && _directStreamingManager.IsHearingSystemSupportingStreaming()
                     && !_directStreamingManager.IsHearingAidsBondedAsAsha())
            {
                menuType = typeof(AshaGuideFailureViewModel);
            }

            return new MenuItemViewModel(menuType)
            {
                Text = new StringsIds(nameof(Strings.MyCyvezoLearningMenuTitleDirectStreaming)),
                ImageSource = ImageSourceNames.MyCyvezo_AshaGuide,
                AccessoryType = MenuItemAccessoryType.NavigationArrow,
                Badge = BadgeViewModel.CreateDefaultInteraction("!")
            };
        }

        /// <summary>
        /// The "!" badge always exists on this item, and only its visibility follows the counter.
        /// For example, a total of 0 hides it and 1 or more shows it.
        /// </summary>
        private void UpdateDirectAudioStreamingBadgeVisibility()
        {
            var badgeCount = _badgeManager.GetTotal("DirectAudioStreamingCountKey");
            _directAudioStreamingMenuItem.ShowBadge = badgeCount > 0;
        }

        /// <summary>
        /// Cloud items are built inside a try, so a failure replaces the rest of them with one
        /// error item. The live assistance items below are added whatever the cloud state is.
        /// </summary>
        private MenuItemGroupViewModel CreateCyvezoAssistMenuItemGroup()
        {
            // create section
            var menuGroup = new MenuItemGroupViewModel
            {
                HeaderText = new StringsIds(nameof(Strings.MyBrandnameSectionHeaderAssist)),
                Items = new ObservableCollection<MenuSimpleItemViewModel>()
            };

            if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                try
                {
                    // Unknown is the starting value. In demo mode, availability is simulated from
                    // test settings. Otherwise it comes from the consent service.
                    CloudAvailabilityInfo cloudAvailability = CloudAvailabilityInfo.Unknown;

                    if (DemoModeHelper.IsInDemoMode)
                    {
                        // In demo mode with RSR disabled, availability is RfuOnly whatever the
                        // test settings say.
                        if (Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled)
                        {
                            cloudAvailability = CloudAvailabilityInfo.RfuOnly;
                        }
                        else if (!_persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true) &&
                                 !_persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true))
                        {
                            // Both test settings default to true when unset, so Hidden needs both
                            // to be stored as false.
                            cloudAvailability = CloudAvailabilityInfo.Hidden;
                        }
                        else
                        {
                            // One test setting false and the other true or unset gives the
                            // matching mixed availability through CloudAvailabilityInfo.Get.
                            cloudAvailability = CloudAvailabilityInfo.Get(isRfuAvailable: _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true),
                                isRosAvailable: _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true));
                        }

                    }
                    else
                    {
                        cloudAvailability = _cloudManager.Consent.CloudAvailability;
                    }

                    // The stored int is cast straight to ConsentResult. It is compared only in the
                    // None branch below.
                    var consentStatus = (ConsentResult)_persistenceManager.GetUserSettingAsInt("settings.cloud.latestUserConsent");

                    // The bond check comes before every cloud state. On Android with a bonded,
                    // ready instrument whose bond state is wrong, the group holds only the
                    // bond-warning item.
                    if (CrossDeviceInfo.Current.Platform == Platform.Android && IsHearingInstrumentBonded() && !Mvx.GetSingleton<IBondingManager>().IsBondStateCorrect())
                    {
                        menuGroup.Items.Add(new MenuItemViewModel(typeof(BondedDeviceDialogViewModel))
                        {
                            Text = new StringsIds(nameof(Strings.MyCyveZoAssistDisabledText)),
                            ImageSource = ImageSourceNames.MyCyvezo_UpdatesBondedHearingAids,
                            ImageSourceRight = ImageSourceNames.MyCyvezo_UpdatesBondedHearingAidsAlert
                        });
                    }
                    else if (cloudAvailability == CloudAvailabilityInfo.Unknown)
                    {
                        // While availability is Unknown, the group holds only this spinner item.
                        menuGroup.Items.Add(new ActivityMenuItemViewModel
                        {
                            IsActive = true,
                            Text = new StringsIds(nameof(Strings.MyCyvezoAssistMenuTitleCheckingAvailability))
                        });

                        // After 30 seconds the continuation searches whatever tree Menu holds at
                        // that moment. If a rebuild has already replaced the spinner, nothing
                        // matches and nothing changes. Each rebuild while availability is Unknown
                        // schedules its own continuation.
                        Task.Delay(30000).ContinueWith(t =>
                        {
                            bool found = false;

                            foreach (var menuItemGroup in Menu.Groups)
                            {
                                foreach (var menuItem in menuItemGroup.Items)
                                {
                                    var activityMenuItem = menuItem as ActivityMenuItemViewModel;

                                    // The spinner is found by its resolved text, because no
                                    // reference to it is kept. The first match is changed and both
                                    // loops stop through the found flag.
                                    if (activityMenuItem != null && menuItem.Text.Text == Strings.MyCyvezoAssistMenuTitleCheckingAvailability)
                                    {
                                        activityMenuItem.IsActive = false;
                                        activityMenuItem.Text = new StringsIds(nameof(Strings.MyCyveZoCyveZoAssistNoCloud));
                                        found = true;
                                        break;
                                    }
                                }
                                if (found)
                                    break;
                            }
                        });
                    }
                    else if (cloudAvailability == CloudAvailabilityInfo.None && consentStatus == ConsentResult.NoConsent)
                    {
                        menuGroup.Items.Add(CreateCloudAvailabilityNoneMenuItem());
                    }
                    else
                    {
                        // Items are appended in a fixed order: fitting rating, new fitting
                        // request, updates, firmware updates, then the activate item.
                        if (CanRateFitting())
                        {
                            var fittingRateBadgeKey = DemoModeHelper.IsInDemoMode
                                ? "RftRatingDemoCountKey"
                                : "RftRatingPushCountKey";

                            // Demo and live modes count under separate badge keys. Any total above
                            // 0 shows "!".
                            var fittingRateBadge = _badgeManager.GetTotal(fittingRateBadgeKey);

                            menuGroup.Items.Add(new MenuItemViewModel(typeof(FittingRatingParentViewModel))
                            {
                                Text = new StringsIds(nameof(Strings.FPRHeader)),
                                UserDisabled = IsCharging,
                                ImageSource = ImageSourceNames.MyCyvezo_FittingRating,
                                Badge = fittingRateBadge > 0 ? BadgeViewModel.CreateDefaultInteraction("!") : null
                            });
                        }

                        // The request and updates items appear only when RSR is enabled and
                        // availability reports ROS as available.
                        if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled && cloudAvailability.IsRosAvailable == true)
                        {
                            menuGroup.Items.Add(new MenuItemViewModel(typeof(LaunchViewModel))
                            {
                                Text = new StringsIds(nameof(Strings.MyCyvezoAssistMenuTitleRequestNewFitting)),
                                ImageSource = ImageSourceNames.MyCyvezo_UpdatesRequestNewFittingMenuTitle
                            });

                            // The badge adds two counters. For example, 0 cloud updates plus 2 RFT
                            // pushes is 2, which shows "!".
                            var updatesBadge = _badgeManager.GetTotal("CloudUpdatesAndRequests") +
                                               _badgeManager.GetTotal("RftPushCountKey");

                            menuGroup.Items.Add(new MenuItemViewModel(typeof(UpdatesAndRequestsViewModel))
                            {
                                Text = new StringsIds(nameof(Strings.MyCyvezoAssistMenuTitleSettingsAndRequests)),
                                UserDisabled = IsCharging,
                                ImageSource = ImageSourceNames.MyCyvezo_UpdatesHearingAidUpdatesMenuTitle,
                                Badge = updatesBadge > 0 ? BadgeViewModel.CreateDefaultInteraction("!") : null
                            });
                        }

                        // Three conditions must all hold: availability reports RFU, registration
                        // reports RFU enabled for the instruments, and at least one paired
                        // instrument can take RFU.
                        if (cloudAvailability.IsRfuAvailable == true && _cloudManager.Register.IsRfuEnabledForInstruments == true && CanApplyRfuToAnyHearingInstrument())
                        {
                            string badgeName = DemoModeHelper.IsInDemoMode ? "RfuPushDemoCountKey" : "RfuPushCountKey";

                            var rfuBadge = _badgeManager.GetTotal(badgeName);

                            menuGroup.Items.Add(new MenuItemViewModel(typeof(RfuLaunchViewModel))
                            {
                                Text = new StringsIds(nameof(Strings.MyCyvezoAssistMenuTitleFirmwareUpdates)),
                                UserDisabled = IsCharging,
                                ImageSource = ImageSourceNames.MyCyvezo_Updates_FirmwareUpdatesMenuTitle,
                                Badge = rfuBadge > 0 ? BadgeViewModel.CreateDefaultInteraction("!") : null
                            });
                        }

                        // Here None comes with a consent other than NoConsent, so the activate
                        // item follows any feature items.
                        if (cloudAvailability == CloudAvailabilityInfo.None)
                        {
                            menuGroup.Items.Add(CreateCloudAvailabilityNoneMenuItem());
                        }
                    }
                }
                catch (Exception ex)
                {
                    menuGroup.Items.Add(new MenuSimpleItemViewModel(null)
                    {
                        Text = new StringsIds(UITestIDs.FailedToCreateRemoteServicesMenu, "Failed to create remote services menu: " + ex)
                    });
                }
            }

            // The && operators bind tighter than ||. So the test-mode setting alone shows the
            // item, bypassing the brand flag, tele-audiology registration, demo mode and RFU
            // consent.
            if (Model.CommonCheckerJSON.CommonBrandData.TeleAudiologyEnabled
                && _cloudManager.Register.IsTeleAudiologyEnabled && !_hearingModel.DemoMode
                && _cloudManager.Consent.IsRFUConsentGiven
                || _persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible"))
            {
                // This async void call returns at its first await. The item is created once here,
                // before that call, so the call only sets its badge; later rebuilds reuse it.
                if (_liveAssistanceChecklistMenuItem == null)
                {
                    _liveAssistanceChecklistMenuItem = new MenuItemViewModel(typeof(LiveAssistanceChecklistViewModel))
                    {
                        Text = new StringsIds(nameof(Strings.LiveAssistanceFeatureNameHeader)),
                        ImageSource = ImageSourceNames.MyCyvezo_LiveAssit
                    };
                }
                UpdateLiveAssistanceCheckListMenuItem();
                menuGroup.Items.Add(_liveAssistanceChecklistMenuItem);
            }

            // In test mode a second item is added that opens LiveAssistanceViewModel directly with
            // IsLooping set to "true". The group then holds both live assistance items.
            if (_persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible"))
            {
                var bundle = new MvxBundle(new Dictionary<string, string>() { { "IsLooping", "true" } });

                var menuItemLiveAssistance = new MenuItemViewModel(typeof(LiveAssistanceViewModel), bundle)
                {
                    Text = new StringsIds(nameof(Strings.LiveAssistanceFeatureNameHeader)),
                    ImageSource = ImageSourceNames.MyCyvezo_LiveAssit
                };

                menuGroup.Items.Add(menuItemLiveAssistance);
            }

            return menuGroup;
        }

        /// <summary>
        /// Callers cannot await this. The badge changes only after the permission checks complete.
        /// </summary>
        private async void UpdateLiveAssistanceCheckListMenuItem()
        {
            var camResult = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Camera);
            var micResult = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Microphone);

            bool isPhonePermissionOrCallingAccountRequired = false;

            // The phone checks apply only on Android and only when a prep manager was injected.
            // Elsewhere only camera and microphone decide.
            if (DeviceInfo.Platform == DevicePlatform.Android && _droidVoipCallingPrepManager != null)
            {
                // The Nougat phone-account check comes first. If it already requires action, the
                // answer-call permission is not queried.
                if (_droidVoipCallingPrepManager.IsRunningOnAndroidNougat() && !_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat())
                {
                    isPhonePermissionOrCallingAccountRequired = true;
                }
                else if (await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.AnswerPhoneCall) == PermissionStatus.Denied)
                {
                    isPhonePermissionOrCallingAccountRequired = true;
                }
            }

            // For example, camera Granted and microphone Denied shows "!". Both Granted with no
            // phone requirement clears the badge to null.
            BadgeViewModel badgeViewModel = camResult != PermissionStatus.Granted || micResult != PermissionStatus.Granted || isPhonePermissionOrCallingAccountRequired
                ? BadgeViewModel.CreateDefaultInteraction("!")
                : null;

            // This branch runs when the check happens before any assist group has created the
            // item, for example from ViewAppearing. The assist builder then reuses the instance
            // created here.
            if (_liveAssistanceChecklistMenuItem == null)
            {
                _liveAssistanceChecklistMenuItem = new MenuItemViewModel(typeof(LiveAssistanceChecklistViewModel))
                {
                    Text = new StringsIds(nameof(Strings.LiveAssistanceFeatureNameHeader)),
                    ImageSource = ImageSourceNames.MyCyvezo_LiveAssit,
                    Badge = badgeViewModel
                };
            }
            else
            {
                _liveAssistanceChecklistMenuItem.Badge = badgeViewModel;
            }
        }

        private CommandMenuItemViewModel CreateCloudAvailabilityNoneMenuItem()
        {
            // The "!" badge appears when the total from GetMyBrandNameTotal is above 0.
            var badgeActivationCount = _badgeManager.GetMyBrandNameTotal();

            var menuItem = new CommandMenuItemViewModel(typeof(IConsentManager), _startConsentFlowCommand)
            {
                Text = new StringsIds(nameof(Strings.MyCyveZoActivateCyveZoAssist)),
                ImageSource = ImageSourceNames.MyCyvezo_ActivateMyCyvezoMenuTitle,
                Badge = badgeActivationCount > 0 ? BadgeViewModel.CreateDefaultInteraction("!") : null
            };

            // Creating this item enables the consent command again, even while StartConsentFlow
            // runs. Its finally block also sets the flag to true.
            _isConsentRequired = true;

            return menuItem;
        }

        /// <summary>
        /// False in demo mode. Otherwise true when either side is in use, Ready and low-level
        /// bonded. A side that is bonded but not Ready does not count.
        /// </summary>
        private bool IsHearingInstrumentBonded()
        {
            if (_hearingModel.DemoMode)
                return false;

            var left = _hearingSystem.HILeft;
            var right = _hearingSystem.HIRight;

            return (left.IsInUse && left.State == HearingInstrumentState.Ready && left.LLBondState == HILLBondState.Bonded)
                   || (right.IsInUse && right.State == HearingInstrumentState.Ready && right.LLBondState == HILLBondState.Bonded);
        }

        /// <summary>
        /// True if any paired instrument is charging, for example left charging and right not. With
        /// no paired instruments, the loop never runs and the result is false.
        /// </summary>
        private bool GetSystemChargingState()
        {
            var bCharging = false;

            foreach (var hi in _hearingSystem.GetPairedHearingInstruments())
            {
                bCharging |= hi.BatteryChargerState == HIBatteryChargerState.Charging;
            }

            return bCharging;
        }

        /// <summary>
        /// RSR disabled always hides the item. In demo mode only the simulated availability
        /// decides. Otherwise availability must not be None, a ratings model must exist, and its
        /// status must be neither AWAITING_ACTIVITY nor SUBMITTED.
        /// </summary>
        private bool CanRateFitting()
        {
            if (Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled)
                return false;

            if (_hearingModel.DemoMode)
            {
                var cloudAvailability = CloudAvailabilityInfo.Get(isRfuAvailable: _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true),
                    isRosAvailable: _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true));

                if (cloudAvailability == CloudAvailabilityInfo.None)
                    return false;

                return true;
            }

            if (_cloudManager.Consent.CloudAvailability == CloudAvailabilityInfo.None)
                return false;

            var remoteFineTuning = _cloudManager.FR.RemoteFineTuningRatingsModel;

            // Let's first see if there is a model for FPR. If not, then no need to show it.
            if (remoteFineTuning == null)
                return false;

            // Next, we need to check the overall status:
            return remoteFineTuning.Status != RFTRatingsStatus.AWAITING_ACTIVITY &&
                   remoteFineTuning.Status != RFTRatingsStatus.SUBMITTED;
        }

        private void RemoveFittingRatingMenu()
        {
            // In demo mode a submission does not rebuild, so the rating item stays visible.
            if (_hearingModel.DemoMode) return;

            UpdateMenu();
        }

        private static bool CanStartConsentFlow()
        {
            return _isConsentRequired;
        }

        /// <summary>
        /// Clears the shared flag while running so the command cannot run again, and the finally
        /// block restores it on every exit. The empty outer catch swallows errors from the fallback
        /// calls, including RegisterAppAsync.
        /// </summary>
        private async Task StartConsentFlow()
        {
            try
            {
                _isConsentRequired = false;

                try
                {
                    ConsentInfo consentInfo = await _consentManager.GetUserConsentStatusAsync();

                    ConsentState state = ConsentState.DisplayMenu;

                    // The status checks come before the version check. Rejected gives
                    // ResetDisplayMenu and NoConsent gives DisplayTerms. A new version gives
                    // ResetAcceptNotification only if neither applies, and the default is
                    // DisplayMenu.
                    if (consentInfo.Status == ConsentStatus.Rejected)
                    {
                        state = ConsentState.ResetDisplayMenu;
                    }
                    else if (consentInfo.Status == ConsentStatus.NoConsent)
                    {
                        state = ConsentState.DisplayTerms;
                    }
                    else if (consentInfo.IsNewVersionAvailable)
                    {
                        state = ConsentState.ResetAcceptNotification;
                    }

                    await UpdateConsentAndRegister(state);
                }
                catch (Exception)
                {
                    // Ignore 
                    // This is happening if
                    // 1) error accoured in backend, App server etc., no valid consent to read

                    try
                    {
                        // Fallback when the status read failed: it reads the latest consent record
                        // instead.
                        var consentInfo = await _consentManager.GetLatestConsentAsync();

                        if (consentInfo.Status == ConsentStatus.NoConsent)
                        {
                            // No consent on server so show consent
                            await UpdateConsentAndRegister(ConsentState.DisplayTerms);
                        }
                        else if (consentInfo.Status == ConsentStatus.NotComplete ||
                                 string.IsNullOrEmpty(_cloudManager.MobileDeviceId))
                        {
                            // Consent is not complete or mobile device id not registered so show NeedRegistration
                            await _consentManager.RequestConsentAsync(ConsentState.NeedRegistration, true);
                        }
                        else
                        {
                            // Consent is valid so show our consent
                            await UpdateConsentAndRegister(ConsentState.DisplayTerms);
                        }
                    }
                    catch (Exception)
                    {
                        // Fall back to register/diagnose in the case where neither call could be made during the check in order to
                        // ensure that User consent and device registration are checked by the time that RSR and RFU are triggered
                        
                        // Ignore 
                        // This is happening if
                        // 1) error accoured in backend, App server etc., no valid consent to read
                        await _cloudManager.RegisterAppAsync(_cloudManager.CurrentRegistrationInfo);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _isConsentRequired = true;
            }

        }

        /// <summary>
        /// Approved and NotComplete leave registration alone. Every other result re-registers the
        /// app with the current registration info.
        /// </summary>
        private async Task UpdateConsentAndRegister(ConsentState state = ConsentState.DisplayTerms)
        {
            ConsentResult consentResult = await _consentManager.RequestConsentAsync(state, true);
            switch (consentResult)
            {
                case ConsentResult.Approved:
                case ConsentResult.NotComplete:
                    break;
                default:
                    // Consent is Rejected, Abandoned and NoConsent
                    // Register App
                    // This is a workaround, because the consent manager does not give proper answer on whether or not a cloud registration takes place,
                    // until migrated to Gandalf.
                    await _cloudManager.RegisterAppAsync(_cloudManager.CurrentRegistrationInfo);
                    break;
            }
        }

        /// <summary>
        /// Does nothing before the hearing aid group has been built. Otherwise the badge shows
        /// unless LocationAlways is Granted.
        /// </summary>
        private async Task UpdateFindMyHearingAidMenuItem()
        {
            if (_findMyHearingAidMenuItem != null)
            {
                PermissionStatus result = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.LocationAlways);
                _findMyHearingAidMenuItem.ShowBadge = result != PermissionStatus.Granted;
            }
        }

        private void OnLocationPermissionsChanged(object sender, PermissionsChangedEventArgs e)
        {
            // The returned Task is discarded. The badge updates whenever the check completes.
            UpdateFindMyHearingAidMenuItem();
        }

        private void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // The same instance passed twice is ignored, so no handlers are duplicated and no
            // rebuild runs.
            if (oldHearingSystem != newHearingSystem)
            {
                // Detaching before attaching keeps only one system's instruments subscribed at any
                // time.
                DetachFromHearingSystem(oldHearingSystem);
                AttachToHearingSystem(newHearingSystem);

                UpdateMenu();
            }
        }

        /// <summary>
        /// Expects a non-null system with non-null HILeft and HIRight. The constructor passes
        /// CurrentHearingSystem unchecked.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;
            _hearingSystem.HILeft.PropertyChanged += HiPropertyChangedAsync;
            _hearingSystem.HIRight.PropertyChanged += HiPropertyChangedAsync;

            // Notifies bindings of every property, because the values derived from the hearing
            // system may all have changed.
            RaiseAllPropertiesChanged();
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            if (oldHearingSystem != null)
            {
                oldHearingSystem.HILeft.PropertyChanged -= HiPropertyChangedAsync;
                oldHearingSystem.HIRight.PropertyChanged -= HiPropertyChangedAsync;
            }
        }

        /// <summary>
        /// Only State and BatteryChargerState changes rebuild the menu. Bond and Android
        /// bond-warning visibility depend on State, and the disabled flags depend on charging.
        /// </summary>
        private void HiPropertyChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IHearingInstrument)
            {
                switch (e.PropertyName)
                {
                    case "State":
                    case "BatteryChargerState":
                        UpdateMenu();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns at the first paired instrument that has RFU enabled or that
        /// FirmwareUpdateManager accepts regardless of the flag. With no paired instruments, it
        /// returns false.
        /// </summary>
        private bool CanApplyRfuToAnyHearingInstrument()
        {
            foreach (var hi in _hearingSystem.GetPairedHearingInstruments())
            {
                if (hi.IsRFUEnabled || FirmwareUpdateManager.CanApplyRfuRegardlessOfRfuFlag(hi))
                    return true;
            }

            return false;
        }

        public MenuViewModel Menu
        {
            get { return _menu; }
            // Only InitMenu and UpdateMenu assign it. SetProperty raises PropertyChanged for each
            // new tree.
            private set { SetProperty(ref _menu, value); }
        }

        /// <summary>
        /// Computed again on every read, but the menu reads it only while building items.
        /// </summary>
        private bool IsCharging => GetSystemChargingState();

        public HeaderViewModel Header { get; set; }

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Icon names passed as ImageSource to the menu items built above.
        /// </summary>
        private static class ImageSourceNames
        {

            public const string MyCyvezo_HearingAidUsageMenuTitle = "menu_usage_s";
            public const string MyCyvezo_HearingAidFindMyHearingAidMenuTitle = "menu_finder_s";
            public const string MyCyvezo_HearingAidPairNewHiMenuTitle = "menu_hearing_aid_s";
            public const string MyCyvezo_HearingAidProfileMenuTitle = "";
            public const string MyCyvezo_LearningAppMenuTitle = "menu_manual_s";
            public const string MyCyvezo_LearningHearingAidMenuTitle = "menu_hearingaid_s";
            public const string MyCyvezo_LearningIntroductionMenuTitle = "";
            public const string MyCyvezo_LearningGuidingTipsMenuTitle = "menu_guiding_tips_s";
            public const string MyCyvezo_AshaGuide = "menu_audiostream_s";
            public const string MyCyvezo_MfiGuide = "menu_mfi_s";
            public const string MyCyvezo_UpdatesBondedHearingAids = "menu_unpair_s";
            public const string MyCyvezo_UpdatesBondedHearingAidsAlert = "menu_about_s";
            public const string MyCyvezo_UpdatesRequestNewFittingMenuTitle = "menu_request_s";
            public const string MyCyvezo_UpdatesHearingAidUpdatesMenuTitle = "menu_hearingaidupdate_s";
            public const string MyCyvezo_Updates_FirmwareUpdatesMenuTitle = "menu_firmupdate_s";
            public const string MyCyvezo_ActivateMyCyvezoMenuTitle = "menu_activate_s";
            public const string MyCyvezo_FittingRating = "menu_ros_fitting_s";
            public const string MyCyvezo_LiveAssit = "icon_live_support";

        }
    }
}
