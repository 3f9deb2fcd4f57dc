/*
 * Holds the app-wide RFT, RSR, RSR-request and RFU caches, each as a lazily created real instance
 * and a separate demo instance. The public cache properties choose between them on every access by
 * reading DemoModeHelper.IsInDemoMode, so the same caller can see different caches before and
 * after a mode switch. The static constructor resolves the cloud manager and subscribes to
 * demo-mode changes and to the live hearing system's configuration and fitting events, so
 * ICloudManager and IHearingModel must be registered with Mvx before any member is touched. A
 * hearing-system change empties the real RFT and RSR caches unless an RFT apply is in progress, as
 * marked by BeginApplyRft and EndApplyRft. UpdateNotificationsCount turns the cache contents into
 * the tab-bar badge count.
 */
using Cloud;
using Common;
using Common.Logging;
using Gandalf.ROS.RFU;
using Gandalf.ROS.RSR;
using Model;
using MvvmCross.Platform;
using System;
using System.Threading.Tasks;
using System.Linq;
using Gandalf.Classes;

namespace Gandalf.ROS.Common
{
    public static class ROSCacheHelper
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(ROSCacheHelper));

        /// <summary>
        /// Each real cache is built on first use only; the demo caches below are separate instances
        /// of demo subclasses, so the two sets keep their own items.
        /// </summary>
        private static readonly Lazy<RftCache> rftCacheLazy = new Lazy<RftCache>(() => new RftCache());
        private static readonly Lazy<RsrCache> rsrCacheLazy = new Lazy<RsrCache>(() => new RsrCache());
        private static readonly Lazy<RsrRequestCache> rsrRequestsCacheLazy = new Lazy<RsrRequestCache>(() => new RsrRequestCache());
        private static readonly Lazy<RfuCache> rfuCacheLazy = new Lazy<RfuCache>(() => new RfuCache());
        private static readonly Lazy<RftCache> demoRftCacheLazy = new Lazy<RftCache>(() => new DemoRftCache());
        private static readonly Lazy<RsrCache> demoRsrCacheLazy = new Lazy<RsrCache>(() => new DemoRsrCache());
        private static readonly Lazy<RsrRequestCache> demoRsrRequestCacheLazy = new Lazy<RsrRequestCache>(() => new DemoRsrRequestCache());
        private static readonly Lazy<RfuCache> demoRfuCacheLazy = new Lazy<RfuCache>(() => new DemoRfuCache());
        
        /// <summary>
        /// Runs once, before the first use of any member of this class; the event subscriptions
        /// made here are never removed.
        /// </summary>
        static ROSCacheHelper()
        {
            CloudManager = Mvx.Resolve<ICloudManager>();
            DemoModeHelper.IsInDemoModeChanged += DemoModeChanged;

            var model = Mvx.Resolve<IHearingModel>();
            model.LiveHearingSystem.HearingSystemConfigurationChanged += LiveHearingSystem_HearingSystemConfigurationChanged;
            model.LiveHearingSystem.HearingSystemFittingChanged += LiveHearingSystem_HearingSystemFittingChanged;
        }

        /// <summary>
        /// Gets a cache of RSRs with associated RFTs.
        /// </summary>
        public static RftCache RftCache => DemoModeHelper.IsInDemoMode ? demoRftCacheLazy.Value : rftCacheLazy.Value;
        /// <summary>
        /// Gets a cache of all RSRs.
        /// </summary>
        public static RsrCache RsrCache => DemoModeHelper.IsInDemoMode ? demoRsrCacheLazy.Value : rsrCacheLazy.Value;
        /// <summary>
        /// Gets a cache of RSRs that are shown for HearingCare Professionals to create RFTs for.
        /// </summary>
        public static RsrRequestCache RsrRequestCache => DemoModeHelper.IsInDemoMode ? demoRsrRequestCacheLazy.Value : rsrRequestsCacheLazy.Value;
        /// <summary>
        /// Gets a cache of RFUs.
        /// </summary>
        public static RfuCache RfuCache => DemoModeHelper.IsInDemoMode ? demoRfuCacheLazy.Value : rfuCacheLazy.Value;

        internal static ICloudManager CloudManager { get; set; }

        /// <summary>
        /// A plain flag, not a counter: a nested Begin/End pair turns suppression off at the first
        /// EndApplyRft.
        /// </summary>
        private static bool IsApplyingRft { get; set; } = false;

        /// <summary>
        /// Updates the badge count on the tab bar according the caches.
        /// </summary>
        public static void UpdateNotificationsCount()
        {
            var badgeManager = Mvx.GetSingleton<IBadgeManager>();

            // Take(1) limits this to 0 or 1: with three new RFTs the count is 1, and if the first
            // active RFT is not new the count is 0 even when later ones are new.
            var count = RftCache.ActiveItems
                                .Take(1) //only count the latest new remote tuning update
                                .Count(x => x.IsNew);

            const string cloudUpdatesAndRequestsKey = "CloudUpdatesAndRequests";
            var requestCount = 0;
            // The request has been responded with an rft so no badge check should be made in this case, rft counting only.
            foreach (var rsr in RsrCache.ActiveItems.Where(x => x.IsNew && x.RsrData.Status == RSRStatus.Open))
            {
                if (!RftCache.HasRftForRsr(rsr))
                {
                    requestCount += 1;
                }
            }

            badgeManager.SetCount(count + requestCount, cloudUpdatesAndRequestsKey);

            // Make sure badge count for push notifications is 0.
            const string rftPushCountKey = "RftPushCountKey";
            badgeManager.SetCount(0, rftPushCountKey);

            // Saves only after both keys are set, so both counts are persisted together.
            badgeManager.Save();
        }

        /// <summary>
        /// Call before applying an RFT and EndApplyRft after it, so the hearing-system events
        /// raised by the apply do not wipe the caches.
        /// </summary>
        public static void BeginApplyRft()
        {
            logger.Trace("BeginApplyRft");
            IsApplyingRft = true;
        }

        public static void EndApplyRft()
        {
            logger.Trace("EndApplyRft");
            IsApplyingRft = false;
        }

        public static int GetRsrCount()
        {
            // Uses local current time; an RSR received exactly 30 days ago still counts because
            // the comparison is >=.
            var startDate = DateTimeOffset.Now.Subtract(TimeSpan.FromDays(30));

            return RsrCache.Items.Count(x => !x.IsClosed && x.RsrData.ReceivedDate >= startDate);
        }

        public static async Task SynchronizeRsrCount()
        {
            // Gets the cloud manager through Singleton rather than the CloudManager property; in
            // demo mode the results go into the demo RSR cache, because RsrCache is chosen at call
            // time.
            var rsrResponseList = await (await Singleton.Get<ICloudManager>()).RSR.GetRSRStatusListAsync();
            RsrCache.Update(rsrResponseList.Select(x => new RsrViewModel(x)));
            RsrCache.Save();
        }

        /// <summary>
        /// Only leaving demo mode recalculates the badge from the real caches; entering demo mode
        /// leaves the badge as it was.
        /// </summary>
        private static void DemoModeChanged(object sender, EventArgs e)
        {
            if(!DemoModeHelper.IsInDemoMode)
            {
                UpdateNotificationsCount();
            }
        }

        private static void LiveHearingSystem_HearingSystemFittingChanged()
        {
            logger.Trace("LiveHearingSystem_HearingSystemFittingChanged");
            HandleRefittedInstruments();
        }

        /// <summary>
        /// The configuration argument is not read; both hearing-system events lead to the same
        /// handling.
        /// </summary>
        private static void LiveHearingSystem_HearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            logger.Trace("LiveHearingSystem_HearingSystemConfigurationChanged");
            HandleRefittedInstruments();
        }

        /// <summary>
        /// Each source is checked in its own try block, so a failure in one is logged and counts as
        /// false without hiding the other; returns true if either reports an installation.
        /// </summary>
        internal static bool HasOngoingInstallations()
        {
            var anyRFT = false;
            try
            {
                anyRFT = Mvx.GetSingleton<RfxFlowManager>().HasOngoingInstallations;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get MVX singleton RfxFlowManager");
            }
            var anyRFU = false;
            try 
            { 
                anyRFU = RfuCache.StartedFlows.Any();
            }
            catch(Exception e)
            {
                logger.Error(e, "Failed to get started flows from RfuCache");
            }

            logger.Trace("HasOngoingInstallations: RFT = {0}; RFU = {1}", anyRFT, anyRFU);
            return anyRFT || anyRFU;
        }

        /// <summary>
        /// Works on the real caches through their Lazy fields, not the mode-dependent properties,
        /// so demo caches are never cleared and the real ones are created if needed; the
        /// RSR-request and RFU caches are left as they are.
        /// </summary>
        private static void HandleRefittedInstruments()
        {
            if (IsApplyingRft)
            {
                logger.Trace("HandleRefittedInstruments exit because IsApplyingRft is true");
                return;
            }

            logger.Trace("HandleRefittedInstruments");
            rftCacheLazy.Value.Items.Clear();
            rftCacheLazy.Value.Save();

            rsrCacheLazy.Value.Items.Clear();
            rsrCacheLazy.Value.Save();
        }
    }
}
