/*
 * Hosts the main tab screen. It creates the Home, Connectivity, Personal and More view models plus
 * a connection status view model, tracks the selected tab and keeps a badge count. Constructor
 * subscriptions react to hearing system configuration, badge totals, cloud availability and
 * nudging. Dispose removes the configuration, badge and cloud handlers and disposes the status
 * view model. Start runs the cloud availability refresh once, which recomputes the badge and may
 * start the startup manager.
 */
using System;
using System.Threading.Tasks;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Platform;
using Gandalf.ROS.RFU;
using Model;
using Gandalf.Managers;
using CyveZo.App.Tracking;
using Gandalf.Classes;
using Cloud;
using Gandalf.ROS.Common;
using Gandalf.Nudging;
using CyveZo.App.Tracking.Gandalf.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace Gandalf.ViewModels
{
    public class MainViewModel : StateMachineViewModel, IDisposable
    {
        private readonly IHearingModel _hearingModel;
        private readonly IBadgeManager _badgeManager;
        private readonly IEntryFlowManager _entryFlowManager;
        private readonly ICloudManager _cloudManager;
        private readonly INudgingManager _nudgingManager;

        private readonly ITracker _tracker;

        /// <summary>
        /// Guards Dispose(bool) so that later calls do nothing.
        /// </summary>
        private bool isDisposed;
        private int _selectedIndex;
        /// <summary>
        /// Null when the badge total is zero or less, otherwise the total itself.
        /// </summary>
        private int? _myBrandNameBadge;

        public HomeViewModel Home { get; private set; }
        public ConnectivityViewModel Connectivity { get; private set; }
        public PersonalViewModel Personal { get; private set; }
        public MoreViewModel More { get; private set; }
        public Gandalf.ViewModels.Common.Reconnect.ConnectionStatusViewModel ReconnectModel { get; private set; }

        public MainViewModel(IHearingModel hearingModel, IBadgeManager badgeManager, IEntryFlowManager entryFlowManager, ICloudManager cloudManager, INudgingManager nudgingManager, CyveZo.App.Tracking.ITracker tracker)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _badgeManager = badgeManager ?? throw new ArgumentNullException(nameof(badgeManager));
            _entryFlowManager = entryFlowManager ?? throw new ArgumentNullException(nameof(entryFlowManager));
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _nudgingManager = nudgingManager ?? throw new ArgumentNullException(nameof(nudgingManager));
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

            // Home reuses an instance when the container can resolve one and otherwise constructs
            // a new one. The other tabs are always newly constructed, and Connectivity and
            // Personal get a back-reference to this view model.
            Home = Mvx.CanResolve<HomeViewModel>() ? Mvx.Resolve<HomeViewModel>() : Mvx.IocConstruct<HomeViewModel>();
            Connectivity = Mvx.IocConstruct<ConnectivityViewModel>();
            Connectivity.MainViewModel = this;
            Personal = Mvx.IocConstruct<PersonalViewModel>();
            Personal.MainViewModel = this;
            More = Mvx.IocConstruct<MoreViewModel>();
            ReconnectModel = Mvx.IocConstruct<Gandalf.ViewModels.Common.Reconnect.ConnectionStatusViewModel>();
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;

            _badgeManager.TotalChanged += BadgeManagerTotalChanged;
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChangedHandler;
            UpdateMyBrandNameBadge();

            // Runs once, while the main view model is being constructed.
            Mvx.GetSingleton<RfuFlowManager>().HandleAbortedInstallation();

            _nudgingManager.NudgingDoneChanged += _nudgingManager_NudgingDoneChanged;
        }

        /// <summary>
        /// The nudging manager supplies a tab index, which becomes the selected tab and is tracked
        /// like any other tab change.
        /// </summary>
        private void _nudgingManager_NudgingDoneChanged(object sender, int tab)
        {
            SelectedIndex = tab;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Unsubscribes and disposes only when called from Dispose(). When called from the
        /// finalizer, it only sets the flag.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
                _badgeManager.TotalChanged -= BadgeManagerTotalChanged;
                _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChangedHandler;
                ReconnectModel?.Dispose();
            }

            isDisposed = true;
        }

        ~MainViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Evaluates cloud availability once on start, because the handler otherwise runs only when
        /// availability changes.
        /// </summary>
        public override void Start()
        {
            CloudAvailabilityChangedHandler(_cloudManager, EventArgs.Empty);

        }

        public override void Cleanup()
        {

        }

        public override void TearDown()
        {

        }

        /// <summary>
        /// When the system becomes unconfigured, the startup manager is started again. Any other
        /// configuration is ignored.
        /// </summary>
        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystemConfiguration == HearingSystemConfiguration.Unconfigured)
            {
                Mvx.GetSingleton<IStartupManager>().Start();
            }
        }

        #region Badging
        private void BadgeManagerTotalChanged(object sender, EventArgs e)
        {
            UpdateMyBrandNameBadge();
        }

        private void CloudAvailabilityChangedHandler(object sender, EventArgs e)
        {
            UpdateCloudAvailability();
        }

        /// <summary>
        /// SetProperty returns true only when the value changes, so setting the current tab again
        /// records no navigation event.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if ( SetProperty(ref _selectedIndex, value) )
                {
                    _tracker.NavigationEvent().NavigatedTo(this.SelectedIndex);
                }
            }
        }

        public int? MyBrandNameBadge
        {
            get { return _myBrandNameBadge; }
            set { SetProperty(ref _myBrandNameBadge, value); }
        }

        /// <summary>
        /// For example, a total of 0 sets null and a total of 2 sets 2.
        /// </summary>
        private void UpdateMyBrandNameBadge()
        {
            var total = _badgeManager.GetMyBrandNameTotal();
            MyBrandNameBadge = total > 0 ? (int?)total : null;
        }

        /// <summary>
        /// With ROS available, it synchronizes the cached count and then the badge total. Without
        /// ROS, it resyncs only while a positive badge is shown, because a null badge compares as
        /// not greater than 0. Otherwise the total stays 0 and the badge becomes null. Afterwards,
        /// the startup manager is started if the live assistance permission rule matches.
        /// </summary>
        private async Task UpdateCloudAvailability()
        {
            int total = 0;
            if (_cloudManager.Consent.CloudAvailability.IsRosAvailable == true)
            {
                await ROSCacheHelper.SynchronizeRsrCount();
                _badgeManager.SyncMyBrandNameTotal();
                total = _badgeManager.GetMyBrandNameTotal();
            }
            else if (MyBrandNameBadge > 0)
            {
                _badgeManager.SyncMyBrandNameTotal();
                total = _badgeManager.GetMyBrandNameTotal();
            }
            MyBrandNameBadge = (total > 0) ? (int?)total : null;

            IStartupManager startupManager = Mvx.GetSingleton<IStartupManager>();
            if( await startupManager.GetRule<Managers.StartupManager.Rules.LiveAssistancePermissionRule>().IsMatchAsync() )
            {
                startupManager.Start();
            }
        }
    }
    #endregion
}
