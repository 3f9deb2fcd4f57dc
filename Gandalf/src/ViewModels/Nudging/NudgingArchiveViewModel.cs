/*
 * Lists archived nudging tips as a menu grouped by tip category and lets the user reopen one. It
 * copies the functional and then the motivational nudges from the nudging manager into
 * NudgeMessages. It skips unconfigured nudges, nudges already satisfied while satisfy is active,
 * and nudges the feature filter rejects. Menu is built from those rows only when InitMenu or an
 * event calls UpdateMenu. Cloud or demo-mode changes rebuild the menu, while hearing-system swaps,
 * instrument satisfy changes and nudge resets rebuild rows and menu. Subscriptions made in the
 * constructor are removed in ViewDestroy, or else in the finalizer.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.Classes;
using Gandalf.Helpers;
using Model;
using Gandalf.Nudging;
using Gandalf.ROS.Common;
using Cloud;
using Common;
using Common.Logging;
using MvvmCross.Core.ViewModels;
using Plugin.Battery;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using MvvmCross.Platform;
using Persistence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels.Nudging
{
    public class NudgingArchiveViewModel : MvxViewModel
    {
        private bool _satisfyActivated;
        private readonly INudgingManager _nudgingManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IHearingModel _hearingModel;
        private readonly IFeatureFilterHelper _filterHelper;
        private readonly ICloudManager _cloudManager;
        private readonly ITracker _tracker;
        private IHearingInstrument _bestHi;
        private IHearingSystem _hearingSystem;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<NudgingArchiveViewModel>();
        /// <summary>
        /// Static, so it counts across every archive instance in the process. After any instance
        /// has shown the first-time dialog, the command's can-execute check stays false for the
        /// rest of the run.
        /// </summary>
        private static int _count;
        private StringsIds _title;
        private MenuViewModel _menu;


        public MvxCommand OnFirstTimeArchiveCommand { get; private set; }
        public MvxCommand<MenuItemNudgeViewModel> OnItemClickedCommand { get; private set; }

        public bool SatisfyActivated
        {
            get => _satisfyActivated;
            set
            {
                if (SetProperty(ref _satisfyActivated, value))
                {
                    logger.Debug("SatisfyActivated = {0}", value);
                }
            }
        }

        public HeaderViewModel HeaderControl { get; set; }

        /// <summary>
        /// Maps each of the five tip groups to its header string id. Any other value matches no
        /// case and yields a default StringsIds.
        /// </summary>
        private StringsIds GetHeader(GuidingTipGroup category)
        {
            StringsIds returnString = new StringsIds();

            switch (category)
            {
                case GuidingTipGroup.Program:
                    returnString = new StringsIds("GuidingTipsHeader1");
                    break;
                case GuidingTipGroup.QuickButtons:
                    returnString = new StringsIds("GuidingTipsHeader2");
                    break;
                case GuidingTipGroup.SoundEnhancer:
                    returnString = new StringsIds("GuidingTipsHeader3");
                    break;
                case GuidingTipGroup.MyMenu:
                    returnString = new StringsIds("GuidingTipsHeader4");
                    break;
                case GuidingTipGroup.GeneralHIInfo:
                    returnString = new StringsIds("GuidingTipsHeader5");
                    break;
            }
            return returnString;
        }



        public StringsIds Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public MenuViewModel Menu
        {
            get => _menu;
            private set => SetProperty(ref _menu, value);
        }



        public ObservableCollection<NudgingArchiveMessageViewModel> NudgeMessages { get; set; } = new ObservableCollection<NudgingArchiveMessageViewModel>();

        /// <summary>
        /// Read from the user settings on every access, and the stored integer is cast directly to
        /// the enum.
        /// </summary>
        public NudgingLevel NudgingLevel => (NudgingLevel)_persistenceManager.GetUserSettingAsInt("settings.nudging.level");

        public MainViewModel Main { get; set; }

        public ObservableCollection<MenuItemGroupViewModel> Groups { get; set; } = new ObservableCollection<MenuItemGroupViewModel>();

        public NudgingArchiveViewModel(IPersistenceManager persistenceManager, IHearingModel hearingModel, INudgingManager nudgingManager, IFeatureFilterHelper filterHelper, ICloudManager cloudManager, ITracker tracker) : base()
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _nudgingManager = nudgingManager ?? throw new ArgumentNullException(nameof(nudgingManager));
            _filterHelper = filterHelper ?? throw new ArgumentNullException(nameof(filterHelper));
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;
            DemoModeHelper.IsInDemoModeChanged += IsInDemoModeChanged;

            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            // Attaching and SetSatisfy must come before the first SetupNudgeArchive calls, because
            // the row filter reads SatisfyActivated.
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
            SetSatisfy(_hearingModel.CurrentHearingSystem);

            Title = new StringsIds("MyMenuNudgingTipsText");

            HeaderControl = HeaderViewModelFactory.CreateHeader(Title, ColorStyles.Light)
                .AddButton(new StringsIds(), new MvxCommand(GoBack), Alignment.Left);
            // Sets the back-arrow icon on the first button in the header's list after the header
            // has been built.
            HeaderControl.ButtonList.FirstOrDefault().Icon.IconName = "icon_arrow_back_m";

            OnFirstTimeArchiveCommand = new MvxCommand(OnFirstTimeArchive, OnFirstTimeArchiveCanExecute);
            // Item clicks go to Close(MenuItemNudgeViewModel), which reopens the chosen nudge
            // rather than closing this view model.
            OnItemClickedCommand = new MvxCommand<MenuItemNudgeViewModel>(Close);

            // Functional nudges are added before motivational ones. This order fixes the row order
            // and therefore the order in which groups first appear in the menu.
            SetupNudgeArchive(_nudgingManager.NudgeFunctionalInfo);
            SetupNudgeArchive(_nudgingManager.NudgeMotivationallInfo);

            // The reset handler is subscribed only after the initial fill, so it can only trigger
            // later rebuilds.
            _nudgingManager.NudgeResetCompleted += NudgesResetCompleted;

            _tracker.NavigationEvent().NavigatedTo(ViewType.COG_NUDGING_ARCHIVE);
        }

        /// <summary>
        /// ViewDestroy unsubscribes when the view goes; this covers an archive whose view never
        /// called it.
        /// </summary>
        ~NudgingArchiveViewModel()
        {
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
            DemoModeHelper.IsInDemoModeChanged -= IsInDemoModeChanged;

            DetachFromHearingSystem(_hearingModel.CurrentHearingSystem);
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;

            _nudgingManager.NudgeResetCompleted -= NudgesResetCompleted;
        }

        /// <summary>
        /// The cloud, the demo mode, the hearing model and the nudging manager outlive the archive,
        /// so its handlers go with its view; until then they keep it reachable and the finalizer
        /// does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
            DemoModeHelper.IsInDemoModeChanged -= IsInDemoModeChanged;

            // ViewDestroy detaches the system recorded in _hearingSystem, while the finalizer
            // detaches the model's current system.
            DetachFromHearingSystem(_hearingSystem);
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;

            _nudgingManager.NudgeResetCompleted -= NudgesResetCompleted;
            base.ViewDestroy();
        }

        /// <summary>
        /// Assumes a non-null system that returns a non-null instrument. If the best-available
        /// instrument is in use, its own flag is copied; otherwise satisfy counts as active. The
        /// setter logs only when SetProperty reports a real change.
        /// </summary>
        private void SetSatisfy(IHearingSystem hearingSystem)
        {
            _bestHi = hearingSystem.GetHearingInstrumentWithBestAvailableState();
            if (_bestHi.IsInUse)
            {
                SatisfyActivated = _bestHi.SatisfyActivated;
            }
            else
            {
                SatisfyActivated = true;
            }
        }

        private void GoBack()
        {
            Close(this);
        }

        /// <summary>
        /// The constructor fills rows but never builds Menu, so the view must call this once for
        /// the first menu.
        /// </summary>
        public void InitMenu()
        {
            UpdateMenu();
        }

        private void UpdateMenu()
        {
            Menu = CreateRootMenu();
        }

        /// <summary>
        /// Appends to NudgeMessages without clearing, so a rebuild must clear first, as
        /// ResetNugingMessages does. Example: with SatisfyActivated true, a configured item with
        /// Satisfy 1 is skipped. With SatisfyActivated false, the same item is kept if the filter
        /// features it.
        /// </summary>
        private void SetupNudgeArchive(ObservableCollection<NudgeInformation> list)
        {
            foreach (var item in list)
            {
                if ((SatisfyActivated && item.Satisfy == 1) || !item.Configured)
                {
                    logger.Trace("Remove {0}", item.NudgeKeyHeader);
                    continue;
                }

                if (_filterHelper.IsItemFeatured(item))
                {
                    NudgeMessages.Add(new NudgingArchiveMessageViewModel
                    {
                        NudgeInfo = item,
                        NudingHeader = new LabelViewModel {Text = new StringsIds(item.NudgeKeyHeader)}
                    });
                }
            }
        }

        private MenuViewModel CreateRootMenu()
        {
            return new MenuViewModel(_tracker)
            {
                Groups = GenerateHeaderCells()
            };
        }

        /// <summary>
        /// Chooses a cloud status first, then collects the groups of the current rows, each once,
        /// in first-seen order. It builds one header group per collected group, with that group's
        /// rows as items.
        /// </summary>
        private ObservableCollection<MenuItemGroupViewModel> GenerateHeaderCells()
        {
            const GuidingTipGroup groupToHide = GuidingTipGroup.MyMenu;

            ObservableCollection<MenuItemGroupViewModel> elements = new ObservableCollection<MenuItemGroupViewModel>();

            List<GuidingTipGroup> orderedList = new List<GuidingTipGroup>();
            CloudAvailabilityInfo specificCloudStatus;
            // A cloud disabled in the checker data wins over demo mode and live consent.
            if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                specificCloudStatus = CloudAvailabilityInfo.Hidden;
            }
            else if (DemoModeHelper.IsInDemoMode)
            {

                // retrieve specific demo modes test setting (available/unavailable)
                var isRfuAvailableSetting =
                    _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true);
                var isRosAvailableSetting =
                    _persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true);

                // In demo mode both test settings default to true. Only when both are false is the
                // status forced to Hidden; otherwise it is derived from the pair.
                if (!isRfuAvailableSetting && !isRosAvailableSetting)
                {
                    specificCloudStatus = CloudAvailabilityInfo.Hidden;
                }
                else
                {
                    specificCloudStatus = CloudAvailabilityInfo.Get(isRfuAvailableSetting, isRosAvailableSetting);
                }
                
            }
            else
            {
                specificCloudStatus = _cloudManager.Consent.CloudAvailability;
            }
                 
            foreach (NudgingArchiveMessageViewModel item in NudgeMessages)
            {
                // Rows whose groups go Program, MyMenu, Program give the headers Program then
                // MyMenu.
                if( orderedList.Contains(item.NudgeInfo.GuidingTipGroup) )
                    // already added --> continue
                    continue;

                // groupToHide is the constant MyMenu, so the first check never skips. The MyMenu
                // group is kept only when IsHidden is exactly false.
                if (item.NudgeInfo.GuidingTipGroup == GuidingTipGroup.MyMenu)
                {

                    // hide? (if true --> continue)
                    if (groupToHide != GuidingTipGroup.MyMenu)
                        continue;

                    if (specificCloudStatus.IsHidden != false)
                        continue;
                }
                
                orderedList.Add(item.NudgeInfo.GuidingTipGroup);
            }

            foreach (var item in orderedList)
            {
                elements.Add(new MenuItemGroupViewModel()
                {
                    HeaderText = GetHeader(item),
                    Items = GenerateItemCells(item, specificCloudStatus)
                });
            }
            return elements;
        }

        /// <summary>
        /// Scans all rows once per group and keeps, in row order, those whose group matches
        /// headerIndex.
        /// </summary>
        private ObservableCollection<MenuSimpleItemViewModel> GenerateItemCells(GuidingTipGroup headerIndex, CloudAvailabilityInfo rosStatus)
        {
            ObservableCollection<MenuSimpleItemViewModel> elements = new ObservableCollection<MenuSimpleItemViewModel>();

            foreach (NudgingArchiveMessageViewModel item in NudgeMessages)
            {
                if (headerIndex == item.NudgeInfo.GuidingTipGroup)
                {
                    elements.Add(NudgeItem(item.NudgeInfo));
                }
            }
            return elements;
        }

        private MenuItemNudgeViewModel NudgeItem(NudgeInformation item)
        {
            return new MenuItemNudgeViewModel(typeof(NudgingArchiveViewModel), Parameters.ViewModel)
            {
                Text = new StringsIds(item.NudgeKeyHeader),
                NudingItem = item
            };
        }

        /// <summary>
        /// Shows a one-button notification dialog and then increments the shared counter, which
        /// turns the can-execute check false.
        /// </summary>
        private void OnFirstTimeArchive()
        {
            var okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("NudgingArchiveDialogConfirm"), null);

            DialogViewModel.ShowDialog(new StringsIds("NudgingArchiveDialogHeader"), new StringsIds("NudgingArchiveDialogText"), new[] { okButton }, UITestIDs.DialogBoxNotification);
            _count++;
        }

        private bool OnFirstTimeArchiveCanExecute()
        {
            return _count == 0;
        }



        /// <summary>
        /// Does not close this view. It asks the nudging manager to show the chosen nudge from the
        /// archive, then calls NudgingDoneSetTab with 0.
        /// </summary>
        public void Close(MenuItemNudgeViewModel selectedItem)
        {
            _nudgingManager.ShowFromArchiveNudgeItem(selectedItem.NudingItem, true);
            _nudgingManager.NudgingDoneSetTab(0);
        }


        /// <summary>
        /// Cloud availability and demo mode only affect which groups are shown, so the rows stay
        /// and only the menu is rebuilt.
        /// </summary>
        private void CloudAvailabilityChanged(object sender, EventArgs e)
        {
            UpdateMenu();
        }


        private void IsInDemoModeChanged(object sender, EventArgs e)
        {
            UpdateMenu();
        }


        /// <summary>
        /// The old system is detached before the new one is attached, so each instrument's handler
        /// is attached at most once. Satisfy is recomputed before the rows are rebuilt, because the
        /// row filter depends on it.
        /// </summary>
        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);

            SetSatisfy(newHearingSystem);
            ResetNugingMessages();
        }

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;
            _hearingSystem.HILeft.PropertyChanged += OnHearingModelPropertyChanged;
            _hearingSystem.HIRight.PropertyChanged += OnHearingModelPropertyChanged;
            _hearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHearingModelPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHearingModelPropertyChanged;
            oldHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
        }
        
        /// <summary>
        /// A configuration of None is ignored. Any other value recomputes satisfy from the attached
        /// system and rebuilds the rows.
        /// </summary>
        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystemConfiguration != HearingSystemConfiguration.None)
            {
                SetSatisfy(_hearingSystem);
                ResetNugingMessages();
            }
        }

        private void OnHearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;

            // Reacts only to a SatisfyActivated change on either instrument that differs from the
            // current value. It copies that instrument's flag directly, not the best-available
            // one's.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SatisfyActivated) && SatisfyActivated != hi.SatisfyActivated)
            {
                SatisfyActivated = hi.SatisfyActivated;
                ResetNugingMessages();
            }
        }

        private void NudgesResetCompleted(object sender, EventArgs e)
        {
            ResetNugingMessages();
        }


        /// <summary>
        /// Full rebuild: the rows are cleared, refilled in functional-then-motivational order, and
        /// the menu is rebuilt from them.
        /// </summary>
        private void ResetNugingMessages()
        {
            NudgeMessages.Clear();
            SetupNudgeArchive(_nudgingManager.NudgeFunctionalInfo);
            SetupNudgeArchive(_nudgingManager.NudgeMotivationallInfo);
            UpdateMenu();
        }
    }
}
