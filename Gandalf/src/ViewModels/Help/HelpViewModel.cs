/*
 * Builds the chapters of a help screen as a list of groups, each with a header, an icon and titled
 * items that carry an image or a video, and rebuilds that list when the hearing system or the
 * cloud state changes. The constructor subscribes to the hearing model, the current hearing
 * system, its left and right instruments and the cloud manager, and ViewDestroy removes those
 * subscriptions again. InitHelpItems appends the groups in a fixed order, and device features,
 * checker flags, demo mode and a persisted setting decide which optional groups and items appear.
 * Reload clears the same HelpGroups collection, refills it and raises a change for it. A tap on a
 * group stores it with a state manager singleton under a fresh Guid and then navigates to a pager
 * view model with only that id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Common;
using Cloud;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.ComponentModel;
using Model;
using Gandalf.Classes;
using System.Linq.Expressions;
using Gandalf.ViewModels.Common.Factories;
using Persistence;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.Managers.AIAssistantManager;

namespace Gandalf.ViewModels.Help
{
    public class HelpViewModel : MvxViewModel
    {

        /// <summary>
        /// Backing field for CollectionViewBackGroundColor. It is written only through that
        /// property's setter, which raises a change only when the value differs.
        /// </summary>
        GNColor collectionViewBackGroundColor;
        /// <summary>
        /// _hearingModel supplies CurrentHearingSystem and the event that fires when it is swapped.
        /// _hearingSystem is the system whose events are subscribed now, so ViewDestroy can detach
        /// exactly that one.
        /// </summary>
        IHearingModel _hearingModel;
        IHearingSystem _hearingSystem;
        /// <summary>
        /// Consulted on every rebuild to decide whether the battery, charging and reboot items
        /// appear in the status group.
        /// </summary>
        IChargingManager _chargingManager;

        /// <summary>
        /// Its Execute result feeds the What's New group and is fetched again on every rebuild, not
        /// cached.
        /// </summary>
        private readonly IGetWhatsNewUseCase GetWhatsNewUseCase;
        private readonly IAppInfo _appInfo;
        /// <summary>
        /// Read only for the persisted test setting that can force the live assistance item into
        /// the remote group.
        /// </summary>
        private readonly IPersistenceManager _persistenceManager;
        /// <summary>
        /// Used once, at the end of the constructor, to report the navigation to the help view.
        /// </summary>
        private readonly ITracker _tracker;

        /// <summary>
        /// All three styles come from the light theme when the instance is created. Every group
        /// header, item title and item body built here then shares these same style objects.
        /// </summary>
        private FontStyle HeaderFonstyle = 
            SharedThemeManager.LightTheme.FontStyles.CaptionLeft;  
        private FontStyle TitleFonstyle = 
            SharedThemeManager.LightTheme.FontStyles.Title;
        private FontStyle BodyFonstyle = 
            SharedThemeManager.LightTheme.FontStyles.SmartButtonInactive;
        
        /// <summary>
        /// The view binds to this collection. Reload clears and refills this instance instead of
        /// assigning a new one, so existing bindings keep watching the same object.
        /// </summary>
        public ObservableCollection<HelpGroupsViewModel> HelpGroups { get; set; }

        /// <summary>
        /// Bound to group taps. It passes the tapped group to HandleTap.
        /// </summary>
        public MvxCommand<HelpGroupsViewModel> ItemClickedCommand { get; private set; }

        Gandalf.Classes.StringsIds _Title;
        /// <summary>
        /// Header title string id. It is set once in the constructor and then passed to the header
        /// factory.
        /// </summary>
        public Gandalf.Classes.StringsIds Title
        {
            get { return _Title; }
            set
            {
                // The change is raised only when Equals reports a different id, so assigning an
                // equal id again raises nothing.
                if (!value.Equals(_Title))
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        /// <summary>
        /// Built in the constructor from Title with a single left button that runs GoBack.
        /// </summary>
        public Gandalf.ViewModels.Common.HeaderViewModel HeaderControl { get; set; }

        /// <summary>
        /// The order of steps matters here. HelpGroups must exist before InitHelpItems fills it.
        /// SatisfyActivated must be set before InitHelpItems, because it decides the QuickButton
        /// group. CM must be assigned before InitHelpItems, because the remote group's condition
        /// reads it. cloudManager may be null: the CM setter skips the subscription, and every read
        /// of CM in the item builders checks it for null first.
        /// </summary>
        public HelpViewModel(
            IHearingModel hearingModel,
            IGetWhatsNewUseCase getWhatsNewUseCase,
            ICloudManager cloudManager,
            IChargingManager chargingManager,
            IAppInfo appInfo,
            IPersistenceManager persistenceManager,
            ITracker tracker)
        {
            HelpGroups = new ObservableCollection<HelpGroupsViewModel>();
            ItemClickedCommand = new MvxCommand<HelpGroupsViewModel>(HandleTap);
            GetWhatsNewUseCase = getWhatsNewUseCase;

            // Each required dependency is checked at once and throws ArgumentNullException with
            // the parameter name. Later code dereferences these fields without checking them
            // again.
            _hearingModel = hearingModel ?? throw new ArgumentNullException("hearingModel");
            _chargingManager = chargingManager ?? throw new ArgumentNullException("chargingManager");
            _appInfo = appInfo ?? throw new ArgumentNullException("appInfo");
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException("persistenceManager");

            // This attaches to the system that is current now, then listens for swaps.
            // OnCurrentHearingSystemChanged moves the subscriptions from the old system to the new
            // one.
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            // Seeds SatisfyActivated from the best available instrument before the first build.
            SetSatisfy(_hearingModel.CurrentHearingSystem);

            // The assignment goes through the CM property, whose setter subscribes to
            // CloudAvailabilityChanged when the value is not null.
            CM = cloudManager;

            // First fill of the empty collection. Later fills always come through Reload, which
            // clears first.
            InitHelpItems();

            Title = new Gandalf.Classes.StringsIds("MyCyvezoLearningMenuTitleApp");
            // The back button gets an empty string id as its text. It is aligned left and runs
            // GoBack.
            HeaderControl = HeaderViewModelFactory
                .CreateHeader(Title, ColorStyles.Light)
                .AddButton(new Gandalf.Classes.StringsIds(), new MvxCommand(GoBack), Alignment.Left);
            // The first button is the back button added just above, because it is the only one
            // added here. Only its icon name is replaced.
            HeaderControl.ButtonList.FirstOrDefault().Icon.IconName = "icon_arrow_back_m";
            
            _tracker = tracker;
            // Reports that the help view was navigated to. This happens only on construction, not
            // on each Reload.
            _tracker.NavigationEvent().NavigatedTo(ViewType.Help);
        }

        /// <summary>
        /// Bound to the header back button. It closes this view model.
        /// </summary>
        void GoBack()
        {
            Close(this);
        }

        /// <summary>
        /// The handlers are removed when the view goes, whether the header's back button or the
        /// phone's closed it.
        /// </summary>
        public override void ViewDestroy()
        {
            // _hearingSystem is the system attached last, so the handlers come off the same object
            // they were added to. Setting CM to null makes the setter unsubscribe from the cloud
            // manager and leaves no cloud manager held.
            base.ViewDestroy();
            DetachFromHearingSystem(_hearingSystem);
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            CM = null;
        }

        /// <summary>
        /// Runs when the hearing model swaps its current system. The handlers move from the old
        /// system to the new one, SatisfyActivated is recomputed, and the groups are rebuilt for
        /// the new system's features.
        /// </summary>
        void OnCurrentHearingSystemChanged(
            IHearingSystem oldHearingSystem,
            IHearingSystem newHearingSystem)
        {
            // Detach comes before attach so the handlers are never left on both systems. Detach
            // uses the old system passed in, while Attach overwrites _hearingSystem with the new
            // one.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);

            // SetSatisfy must run before Reload so the QuickButton group reflects the new system
            // and not the previous one.
            SetSatisfy(newHearingSystem);
            Reload();
        }

        /// <summary>
        /// Records the system in _hearingSystem, then adds one shared handler to both instruments'
        /// PropertyChanged and handlers to the configuration and fitting events. Each call adds the
        /// handlers again, so every attach needs exactly one matching detach.
        /// </summary>
        void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;

            _hearingSystem.HILeft.PropertyChanged += OnHearingModelPropertyChanged;
            _hearingSystem.HIRight.PropertyChanged += OnHearingModelPropertyChanged;

            _hearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;
            _hearingSystem.HearingSystemFittingChanged += OnHearingSystemFittingChanged;
        }

        /// <summary>
        /// Mirrors AttachToHearingSystem and removes the same four subscriptions from the system
        /// passed in.
        /// </summary>
        void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHearingModelPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHearingModelPropertyChanged;

            oldHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
            oldHearingSystem.HearingSystemFittingChanged -= OnHearingSystemFittingChanged;
        }

        /// <summary>
        /// Any configuration except None triggers a rebuild. For example, a change to MonauralLeft
        /// reloads the groups, while a change to None leaves them as they are.
        /// </summary>
        void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystemConfiguration != HearingSystemConfiguration.None)
                Reload();
            return;
        }

        /// <summary>
        /// Any fitting change rebuilds the groups, because several item lists check per-program
        /// features of the current hearing system.
        /// </summary>
        void OnHearingSystemFittingChanged()
        {
            Reload();
            return;
        }

        /// <summary>
        /// Shared by the left and right instruments. It reacts only to changes of SatisfyActivated,
        /// and only when the instrument's value differs from the one held here. For example, if the
        /// view model holds false and the left instrument reports true, the value becomes true and
        /// Reload drops the QuickButton group. If the right instrument then reports true, the
        /// values match and nothing is rebuilt.
        /// </summary>
        void OnHearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;

            // The property name is taken from a lambda over the instrument's property instead of a
            // string literal, then compared with the event's name.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SatisfyActivated) &&
                SatisfyActivated != hi.SatisfyActivated)
            {
                SatisfyActivated = hi.SatisfyActivated;
                Reload();
            }
        }

        /// <summary>
        /// Uses the instrument that the hearing system reports with the best available state. If
        /// that instrument is in use, its SatisfyActivated value is copied. Otherwise the value
        /// defaults to true, which hides the QuickButton group.
        /// </summary>
        void SetSatisfy(IHearingSystem hearingSystem)
        {
            IHearingInstrument hearingInstrument = hearingSystem.GetHearingInstrumentWithBestAvailableState();

            if(hearingInstrument.IsInUse)
            {
                SatisfyActivated = hearingInstrument.SatisfyActivated;
                return;
            }

            SatisfyActivated = true;
        }

        /// <summary>
        /// Clear, refill and a property change for HelpGroups are all needed. InitHelpItems only
        /// appends, so without Clear every rebuild would duplicate the groups.
        /// </summary>
        void Reload()
        {
            HelpGroups.Clear();
            InitHelpItems();
            RaisePropertyChanged(() => HelpGroups);
        }

        /// <summary>
        /// Appends the groups in a fixed order: What's New, Programs, Status, Favorites, Finder,
        /// QuickButtons, Sound Enhancer, Tinnitus, Volume and the remote group. It never clears
        /// first, so it must run on an empty collection. The What's New, QuickButtons, Tinnitus and
        /// remote groups are optional. The others are always added, although their item lists can
        /// vary.
        /// </summary>
        void InitHelpItems()
        {
            // Fetched fresh on each build, so a rebuild shows the current What's New content.
            WhatsNewModel whatsNewModel = this.GetWhatsNewUseCase.Execute();
            if (whatsNewModel.WhatsNewItems.Length > 0) // Don't add empty whatsnew items header.
            {
                ObservableCollection<HelpItemViewModel> whatsNewItems = new ObservableCollection<HelpItemViewModel>();
                // The length check above counts the raw items, not the kept ones. If every item
                // has an empty key, the group is still added, with no items.
                foreach (WhatsNewItemModel whatsnewitem in whatsNewModel.WhatsNewItems)
                {
                    // An item is kept only when both its body key and its header key are non-empty
                    // strings. The image name from the model becomes the icon name, with an empty
                    // color.
                    if (whatsnewitem.BodyResourceKey != "" && whatsnewitem.HeaderResourceKey != "")
                    {
                        whatsNewItems.Add(new HelpItemViewModel
                        {
                            Body = new Common.LabelViewModel
                            {
                                Text = new Classes.StringsIds(whatsnewitem.BodyResourceKey),
                                FontStyle = BodyFonstyle
                            },
                            Title = new Common.LabelViewModel
                            {
                                Text = new Classes.StringsIds(whatsnewitem.HeaderResourceKey),
                                FontStyle = TitleFonstyle
                            },
                            HelpImage = new Common.IconViewModel
                            {
                                IconName = whatsnewitem.Image,
                                NormalColor = GNColor.Empty
                            }
                        });
                    }
                }
                // The What's New group's header and icon are fixed. Only its items come from the
                // use case.
                HelpGroups.Add(new HelpGroupsViewModel
                {
                    Header = new Common.LabelViewModel { Text = new Classes.StringsIds("MoreHelpSubmenuWhatsNewLabel"), FontStyle = HeaderFonstyle },
                    HelpIconImage = new Common.IconViewModel
                    {
                        IconName = "menu_whatsnew_s",
                        NormalColor = SharedThemeManager.LightTheme.Element
                    },
                    HelpItems = whatsNewItems
                });
            }
            //Add Programmemenü group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitlePrograms"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "icon_main_default_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = GetValidProgramHelpItems()
            });
            //Add Statusbar group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("TabBarStatusTitle"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "icon_status_default_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = GetValidStatusHelpItems()
            });
            //Add Favorites group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleFavorites"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "icon_favorites_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = new ObservableCollection<HelpItemViewModel>
                {
                    new HelpItemViewModel
                    {
                        // The Favorites group is a fixed list of six items. It does not depend on
                        // device state, features or flags.
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds ("HelpFavoritesIntroText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesIntroTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_program_menu_favorite", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesSaveViaPOText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesSaveViaPOTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_save_favorite_in_program_overview", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesSaveViaSEText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesSaveViaSETitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_save_favorite_in_soundenhancer", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesEditNameText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesEditNameTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_favorite_rename", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesLocationText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesLocationTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_favorite_location", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesDetailsText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFavoritesDetailsTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_favorite_summary", NormalColor = GNColor.Empty }
                    }
                }
            });
            //Add Finder group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleFinder"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "menu_finder_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = new ObservableCollection<HelpItemViewModel>
                {
                    new HelpItemViewModel
                    {
                        // The Finder group is a fixed list of two items, map and nearby, with no
                        // conditions.
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFinderMapText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFinderMapTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_finder_map", NormalColor = GNColor.Empty }
                    },
                    new HelpItemViewModel
                    {
                        Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFinderNearbyText"), FontStyle = BodyFonstyle },
                        Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpFinderNearbyTitle"), FontStyle = TitleFonstyle },
                        HelpImage = new Common.IconViewModel { IconName = "help_finder_sliders", NormalColor = GNColor.Empty }
                    }
                }
            });
            //Add QuickButton group.
            if (!SatisfyActivated)
            {
                // This group is added only when SatisfyActivated is false. Its single item carries
                // a video name instead of an image.
                HelpGroups.Add(new HelpGroupsViewModel
                {
                    Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleQuickButtons"), FontStyle = HeaderFonstyle },
                    HelpIconImage = new Common.IconViewModel { IconName = "icon_quickbuttons_s", NormalColor = SharedThemeManager.LightTheme.Element },
                    HelpItems = new ObservableCollection<HelpItemViewModel>
                    {
                        new HelpItemViewModel
                        {
                            Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpQuickButtonsQBText"), FontStyle = BodyFonstyle  },
                            Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpQuickButtonsQBTitle"), FontStyle = TitleFonstyle },
                            HelpVideo = "help_quickbuttons"
                        }
                    }
                });
            }
            //Add Sound Enhancer Group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleSoundEnhancer"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "icon_finetune_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = GetValidSoundEnhancerHelpItems()
            });
            //Add Tinnitus Manager Group.

            if (_hearingModel.CurrentHearingSystem.AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms())
            {
                // The group appears only when the current hearing system reports an enabled
                // tinnitus feature for its standard programs. Its item list always holds at least
                // the pitch modulation item.
                HelpGroups.Add(new HelpGroupsViewModel()
                {
                    Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleTSG"), FontStyle = HeaderFonstyle },
                    HelpIconImage = new Common.IconViewModel { IconName = "icon_tinnitusmanager_s", NormalColor = SharedThemeManager.LightTheme.Element },
                    HelpItems = GetValidTinnitusHelpItems()
                });
            }
            //Add Volume Control Group.
            HelpGroups.Add(new HelpGroupsViewModel()
            {
                Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleVolumeControls"), FontStyle = HeaderFonstyle },
                HelpIconImage = new Common.IconViewModel { IconName = "icon_volume_outlined_s", NormalColor = SharedThemeManager.LightTheme.Element },
                HelpItems = GetValidVolumeHelpItems()
            });

            //Add ROS Group.
            if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled && ((CM != null && CM.Consent.CloudAvailability.IsHidden == false) || DemoModeHelper.IsInDemoMode))
            {
                // The group is shown only when the checker data does not disable the cloud, and
                // either a cloud manager is held whose availability is not hidden, or demo mode is
                // on. For example, demo mode with CM null shows the group, while CloudDisabled set
                // to true hides it even in demo mode.
                HelpGroups.Add(new HelpGroupsViewModel()
                {
                    Header = new Common.LabelViewModel() { Text = new Classes.StringsIds("HelpChapterTitleROS"), FontStyle = HeaderFonstyle },
                    HelpIconImage = new Common.IconViewModel { IconName = "ros_update_s", NormalColor = SharedThemeManager.LightTheme.Element },
                    HelpItems = GetValidROSHelpItems()
                });
            }
        }

        /// <summary>
        /// The result holds between one and six items. The four request and fitting items depend on
        /// RSRDisabled being false, the software update item is always present, and the live
        /// assistance item comes last when its condition holds.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidROSHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();


            // When the checker data sets RSRDisabled, only the software update item and possibly
            // live assistance remain.
            if (!Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled)
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSIntroText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSIntroTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "assist_intro",
                        NormalColor = GNColor.Empty
                    }
                });

                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSSendRequestText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSSendRequestTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "assist_send_req",
                        NormalColor = GNColor.Empty
                    }
                });


                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSFittingRatingText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSFittingRatingTitel"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_rating",
                        NormalColor = GNColor.Empty
                    }
                });

                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSUpdateText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSUpdateTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "assist_fit_update",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            // Added whatever the RSRDisabled flag says, so the remote group is never empty once it
            // is shown.
            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSSoftwareUpdateText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpROSSoftwareUpdateTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "assist_install_update",
                    NormalColor = GNColor.Empty
                }
            });
			// CM is checked for null before it is read. In demo mode the group can be built
			// with CM null, and then the item is not added through the brand condition. If
			// TeleAudiologyEnabled is false, && short-circuits and CM is not read. The persisted
			// test setting alone is enough to show the item.
			if ((Model.CommonCheckerJSON.CommonBrandData.TeleAudiologyEnabled && CM != null && CM.Register.IsTeleAudiologyEnabled && !DemoModeHelper.IsInDemoMode) || _persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible"))
			{
				// When present, this item always follows the software update item.
				helpItems.Add(new HelpItemViewModel()
				{
					Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpChapterBodyLiveAssistance"), FontStyle = BodyFonstyle },
					Title = new Common.LabelViewModel { Text = new Classes.StringsIds("MyCyvezoAssistMenuTitleLiveAssistance"), FontStyle = TitleFonstyle },
					HelpImage = new Common.IconViewModel
					{
						IconName = "live_assistance",
						NormalColor = GNColor.Empty
					}
				});
			}

            return helpItems;
        }


        /// <summary>
        /// Intro and tones are always first, both as videos. Noise, speech and wind items follow
        /// only when the current hearing system enables the feature named by their key in any
        /// standard program. Reset always comes last. The list therefore holds three to six items.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidSoundEnhancerHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerIntroText"), FontStyle = BodyFonstyle},
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerIntroTitle"), FontStyle = TitleFonstyle },
                HelpVideo = "help_sound_enhancer"
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerTonesText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerTonesTitle"), FontStyle = TitleFonstyle },
                HelpVideo = "help_tones"
            });


            // Each feature key is checked against the current hearing system at build time. A
            // fitting change that enables or disables a feature therefore shows up only after the
            // rebuild it triggers.
            if (_hearingModel.CurrentHearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Pnr.Mode"))
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerNoiseText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerNoiseTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_noise",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            if (_hearingModel.CurrentHearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Speech.Focus"))
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerSpeechText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerSpeechTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_focus",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            if (_hearingModel.CurrentHearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("WindNoiseReduction"))
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerWindText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerWindTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_wind",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            // The reset item is always added, and always last.
            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerResetText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpSoundEnhancerResetTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_reset",
                    NormalColor = GNColor.Empty
                }
            });

            return helpItems;
        }

        /// <summary>
        /// The two connectivity items are always present. The battery status, charging and reboot
        /// items are added together only when the charging manager reports support, so the list
        /// holds either two or five items.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidStatusHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpConnectivityOverviewText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpConnectivityOverviewTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_connection",
                    NormalColor = GNColor.Empty
                }
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpConnectivityMissingText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpConnectivityMissingTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_connectionerror",
                    NormalColor = GNColor.Empty
                }
            });

            // This one flag controls all three battery-related items.
            if (_chargingManager.BatteryChargingSupported)
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpBatteryOverviewText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpBatteryOverviewTitle"), FontStyle = TitleFonstyle },
                    HelpVideo = "help_batterystatus"
                });

                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpChargeOverviewText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpChargeOverviewTitle"), FontStyle = TitleFonstyle },
                    HelpVideo = "help_batterycharging"
                });

                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpRebootOverviewText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel
                    {
                        Text = new Classes.StringsIds("HelpRebootOverviewTitle"),
                        FontStyle = TitleFonstyle
                    },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_reboot",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            return helpItems;
        }

        /// <summary>
        /// Volume, split volume and mute are fixed. A fourth item is added when the assistant
        /// manager is enabled.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidVolumeHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsVolumeText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsVolumeTitle"), FontStyle = TitleFonstyle},
                HelpVideo = "help_volume"
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsSplitText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsSplitTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_splitvolume",
                    NormalColor = GNColor.Empty
                }
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsMuteText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsMuteTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_mute",
                    NormalColor = GNColor.Empty
                }
            });

            // The assistant manager is resolved from the container on every build instead of being
            // injected. Its current IsEnabled value decides the item.
            if (Mvx.Resolve<IAIAssistantManager>().IsEnabled)
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsSiriText2"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpVolumeControlsSiriTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_program_siri",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            return helpItems;
        }

        /// <summary>
        /// Three video items about changing programs, the overview and the top menu are fixed. A
        /// fourth image item follows when the assistant manager is enabled.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidProgramHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsCardsText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsCardsTitle"), FontStyle = TitleFonstyle },
                HelpVideo = "help_program_change"
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsProgramOverviewText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsProgramOverviewTitle"), FontStyle = TitleFonstyle },
                HelpVideo = "help_program_overview"
            });

            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsTopMenuText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsTopMenuTitle"), FontStyle = TitleFonstyle },
                HelpVideo = "help_program_top"
            });
            

            // This is the same assistant check as in the volume list, so both groups gain or lose
            // their assistant item together.
            if (Mvx.Resolve<IAIAssistantManager>().IsEnabled)
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsSiriProgramText2"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpProgramsSiriProgramTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_program_siri",
                        NormalColor = GNColor.Empty
                    }
                });
            }

            return helpItems;
        }

        /// <summary>
        /// The natural sound item leads only when that feature is enabled in any standard program.
        /// Pitch modulation is always added, so the list holds one or two items.
        /// </summary>
        ObservableCollection<HelpItemViewModel> GetValidTinnitusHelpItems()
        {
            ObservableCollection<HelpItemViewModel> helpItems = new ObservableCollection<HelpItemViewModel>();
            if (_hearingModel.CurrentHearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Tsg.NaturalSound"))
            {
                helpItems.Add(new HelpItemViewModel()
                {
                    Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpTSGNatureText"), FontStyle = BodyFonstyle },
                    Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpTSGNatureTitle"), FontStyle = TitleFonstyle },
                    HelpImage = new Common.IconViewModel
                    {
                        IconName = "help_nature_sounds",
                        NormalColor = GNColor.Empty
                    }
                });
            }
            helpItems.Add(new HelpItemViewModel()
            {
                Body = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpTSGPitchModulationText"), FontStyle = BodyFonstyle },
                Title = new Common.LabelViewModel { Text = new Classes.StringsIds("HelpTSGPitchModulationTitle"), FontStyle = TitleFonstyle },
                HelpImage = new Common.IconViewModel
                {
                    IconName = "help_tsg",
                    NormalColor = GNColor.Empty
                }
            });

            return helpItems;
        }

        /// <summary>
        /// Starts a new state entry in the singleton state manager under a fresh Guid and gets its
        /// init arguments back. It gives the tapped group a footer, stores the group in those
        /// arguments and navigates with only the id. The pager view model then uses that id to look
        /// up the group, since navigation parameters here carry simple values and not objects.
        /// </summary>
        public void HandleTap(HelpGroupsViewModel GroupViewModel)
        {
            HelpViewModelStateManager startupStateManager =
                Mvx.GetSingleton<HelpViewModelStateManager>();
            HelpViewModelInitArguments initArguments = startupStateManager.StartNew(Guid.NewGuid());
            
            // This changes the group object that stays in HelpGroups, so a later tap on the same
            // group replaces the footer set before.
            GroupViewModel.FooterViewModel = GroupViewModel.CreateFooter(true);

            initArguments.HelpGroup = GroupViewModel;

            ShowViewModel<HelpViewPagerViewModel>(new { id = initArguments.Id });
        }

        /// <summary>
        /// Raises the change only when the new color differs from the stored one.
        /// </summary>
        public GNColor CollectionViewBackGroundColor
        {
            get
            {
                return collectionViewBackGroundColor;
            }
            set
            {
                if (collectionViewBackGroundColor != value)
                {
                    collectionViewBackGroundColor = value;
                    RaisePropertyChanged(() => CollectionViewBackGroundColor);
                }
            }
        }

        bool satisfyActivated;
        /// <summary>
        /// Read by InitHelpItems to decide the QuickButton group and compared in the instrument
        /// handler. The setter raises a change on every assignment, even when the value is the
        /// same.
        /// </summary>
        public bool SatisfyActivated
        {
            get { return satisfyActivated; }
            set
            {
                satisfyActivated = value;
                RaisePropertyChanged(() => SatisfyActivated);
            }
        }

        /// <summary>
        /// True when the last attached system reports either MonauralLeft or MonauralRight. The
        /// configuration is read up to twice per call.
        /// </summary>
        public bool IsMonoraul
        {
            get
            {
                return _hearingSystem.GetHearingSystemConfiguration() == Model.HearingSystemConfiguration.MonauralLeft ||
                    _hearingSystem.GetHearingSystemConfiguration() == Model.HearingSystemConfiguration.MonauralRight;
            }
        }



        ICloudManager cloudMgr;
        /// <summary>
        /// The setter moves the CloudAvailabilityChanged subscription to the new manager. Assigning
        /// null only detaches from the old one. Assigning the same instance again removes and
        /// re-adds the handler, which leaves a single subscription.
        /// </summary>
        ICloudManager CM
        {
            get { return cloudMgr; }
            set
            {
                if (cloudMgr != null)
                {
                    cloudMgr.CloudAvailabilityChanged -= CM_CloudAvailabilityChanged;
                }
                cloudMgr = value;
                if (cloudMgr != null)
                {
                    cloudMgr.CloudAvailabilityChanged += CM_CloudAvailabilityChanged;
                }
            }
        }

        /// <summary>
        /// A change in cloud availability rebuilds the groups, because the remote group's condition
        /// reads the availability flag from CM.
        /// </summary>
        void CM_CloudAvailabilityChanged(object sender, EventArgs e)
        {
            Reload();
        }
    }
}
