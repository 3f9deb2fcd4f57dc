/*
 * Keeps two persisted lists of tips, functional and motivational, and decides which one to show
 * next. The constructor merges tip descriptors from brand JSON resources into the two caches. It
 * also subscribes to hearing-system, instrument and cloud-consent events, and runs Update, which
 * marks every tip skipped and unconfigured and then re-enables tips by battery support,
 * RunningOnDroid, available programs, cloud availability and the Satisfy flag. GetNudgingMessage
 * serves tips flagged for archive display first, otherwise an unshown, unskipped tip whose
 * StartDay has been reached by the days elapsed since the stored timestamp.
 * SetFunctionalNudgingIntervals rewrites those StartDay values whenever the nudging level is
 * applied.
 */
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Home.SmartAdjust;
using Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Persistence;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Gandalf.Nudging
{
    /// <summary>
    /// Deriving from MvxViewModel gives access to ShowViewModel, used when nudging is switched back
    /// on without a level.
    /// </summary>
    public class NudgingManager : MvxViewModel, INudgingManager
    {
        #region Fields
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<NudgingManager>();
        private readonly IPersistenceManager _persistenceManager;
        private readonly ISmartAdjustmentManager _smartManager;
        private readonly IProgramManager _programManager;
        private readonly IHearingModel _hearingModel;
        private readonly IChargingManager _chargingManager;
        private readonly Cloud.ICloudManager _cloudManager;
        private readonly IAppInfo _appInfo;
        private readonly Gandalf.Helpers.IFeatureFilterHelper _filterHelper;
        private readonly ITracker _tracker;
        private readonly Model.Configuration.ConfigurationManager _config;
        /// <summary>
        /// Holds the system whose events are currently subscribed; OnCurrentHearingSystemChanged
        /// swaps it, and AdjustMixinAssets reads its configuration.
        /// </summary>
        private IHearingSystem _hearingSystem;

        #region private members
        /// <summary>
        /// Starts as Unknown, which SetSkippedStatusOnAssistTab treats the same as None, until the
        /// constructor reads the real consent value.
        /// </summary>
        private Cloud.CloudAvailabilityInfo cloudAvailability = Cloud.CloudAvailabilityInfo.Unknown;

        /// <summary>
        /// Each cache is created on first access through NudgingFunctionalCache or
        /// NudgingMotivationalCache, which expose it as the NudgingCache base type.
        /// </summary>
        private Lazy<NudgeFunctionalCache> nudgingFunctionalCacheLazy = new Lazy<NudgeFunctionalCache>(() =>
             new NudgeFunctionalCache());

        private Lazy<NudgeMotivationalCache> nudgingMotivationalCacheLazy = new Lazy<NudgeMotivationalCache>(() =>
             new NudgeMotivationalCache());

        /// <summary>
        /// Day gaps used by SetFunctionalNudgingIntervals: this Mixed pair applies to every level
        /// except ExpertLevel, and the OnlyFunc values below apply to ExpertLevel.
        /// </summary>
        private const int MixedNudgeDelayFirst = 10;
        private const int MixedNudgeDelayLast = 7;

        private const int OnlyFuncNudgeDelayFirst = 1;
        private const int OnlyFuncNudgeLongDelayLast = 4;
        private const int OnlyFuncNudgeShortDelayLast = 3;
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// The order of steps matters. The system is attached before Update so AdjustMixinAssets
        /// has _hearingSystem, and the caches are merged before the archive reset and Update so
        /// both act on merged items. SatisfyActivated and MixInSupported are set before Update
        /// because its skip rules read them.
        /// </summary>
        public NudgingManager(
                    IHearingModel hearingModel,
                    IPersistenceManager persistenceManager,
                    Model.Configuration.ConfigurationManager configurationManager,
                    Cloud.ICloudManager cloudManager,
                    IChargingManager chargingManager,
                    ISmartAdjustmentManager smartManager,
                    IAppInfo appInfo,
                    IProgramManager programManager,
                    Gandalf.Helpers.IFeatureFilterHelper filterHelper,
                    ITracker tracker)
        {
            // Every dependency is required; a null argument throws before any event subscription
            // is made.
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _config = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _smartManager = smartManager ?? throw new ArgumentNullException(nameof(smartManager));
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _chargingManager = chargingManager ?? throw new ArgumentNullException(nameof(chargingManager));
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            _filterHelper = filterHelper ?? throw new ArgumentNullException(nameof(filterHelper));
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

            AttachToHearingSystem(hearingModel.CurrentHearingSystem);
            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            // Each call merges the resource descriptors with the items persisted earlier, so
            // runtime state such as Shown survives, and returns the cache's own Items collection.
            NudgeFunctionalInfo = LoadNudgingInfoList(NudgingFunctionalCache, Resources.Brand.nudgefunctionalinfo);
            NudgeMotivationallInfo = LoadNudgingInfoList(NudgingMotivationalCache, Resources.Brand.nudgemotivationalinfo);

            // Archive display requests do not survive a restart: every ShowFromArchive flag is
            // cleared and saved.
            ResetShownFromArchives(NudgingFunctionalCache);
            ResetShownFromArchives(NudgingMotivationalCache);

            // The handler re-reads availability from the consent object rather than from the event
            // args and runs the full Update, so the assist tab tip follows consent changes.
            cloudManager.Consent.CloudAvailabilityChanged += (sender, e) =>
            {
                cloudAvailability = cloudManager.Consent.CloudAvailability;
                Update();
            };
            // Read once here so the first Update below sees the current value; the handler only
            // covers later changes.
            cloudAvailability = cloudManager.Consent.CloudAvailability;

            SetSatisfy(hearingModel.CurrentHearingSystem);
            SetMixinStatus(hearingModel.CurrentHearingSystem);

            Update();

            // The stored integer is cast straight to NudgingLevel; if it is NoNudgingLevel,
            // SetFunctionalNudgingIntervals leaves StartDay values as the resource defined them.
            var storedLevel = _persistenceManager.GetUserSettingAsInt("settings.nudging.level");

            SetFunctionalNudgingIntervals((NudgingLevel)storedLevel);

            // The same raw integer is reported to the tracker as the nudging-level user dimension.
            tracker.CustomDimensionEvent().SetCustomDimension(storedLevel, UserDimension.NudgingLevel);
        }
        #endregion
        #region Public members
        /// <summary>
        /// Both properties point at the caches' Items collections, so cache changes show here;
        /// ReloadItems replaces the references.
        /// </summary>
        public ObservableCollection<NudgeInformation> NudgeFunctionalInfo { get; private set; }
        public ObservableCollection<NudgeInformation> NudgeMotivationallInfo { get; private set; }

        public event EventHandler NudgingStateChanged;

        private void OnNudgingStateChanged()
        {
            NudgingStateChanged.Raise(this, EventArgs.Empty);
        }
        public event EventHandler<int> NudgingDoneChanged;

        /// <summary>
        /// The tab index comes from the caller and is only relayed to NudgingDoneChanged
        /// subscribers.
        /// </summary>
        public void NudgingDoneSetTab(int tab)
        {
            NudgingDoneChanged?.Invoke(this, tab);
        }

        public event EventHandler NudgeResetCompleted;

        /// <summary>
        /// The setting is written only when the value actually changes, but NudgingStateChanged is
        /// raised on every set, including a redundant one.
        /// </summary>
        public bool NudgingEnabled
        {
            set
            {
                if (_persistenceManager.GetUserSettingAsBool("settings.nudging.status") != value)
                {
                    _persistenceManager.SetUserSetting("settings.nudging.status", value);

                    var currentLevel = (NudgingLevel)_persistenceManager.GetUserSettingAsInt("settings.nudging.level");

                    if (value) //if me selected nudging on
                    {
                        // do this if nudging is off and we have no nudging level. That happens only to users migrated to the new version
                        if (currentLevel == NudgingLevel.NoNudgingLevel)
                        {
                            // Turning nudging on while the level is NoNudgingLevel opens the
                            // restart screen so a level can be chosen; the level itself is not
                            // written here.
                            ShowViewModel<ViewModels.Nudging.NudgingRestartViewModel>();
                        }
                    }
                    else
                    {
                        // set level to minus one, nudginglevel.nonudginglevel
                        _persistenceManager.SetUserSetting("settings.nudging.level", (int)NudgingLevel.NoNudgingLevel);

                    }

                }
                OnNudgingStateChanged();

            }
            get
            {
                return _persistenceManager.GetUserSettingAsBool("settings.nudging.status");
            }
        }

        /// <summary>
        /// The flag is persisted at once; GetNudgingMessage returns archive-flagged items ahead of
        /// anything scheduled, whatever the level.
        /// </summary>
        public void ShowFromArchiveNudgeItem(NudgeInformation item, bool value)
        {
            item.ShowFromArchive = value;
            SaveNudgeItem(item);

        }

        /// <summary>
        /// Showing a motivational tip pulls the next pending functional tip forward by the
        /// motivational tip's StartDay, so the two delays do not add up. Example: functional
        /// StartDay 10 and motivational StartDay 7 leave the functional tip at 3. A functional
        /// StartDay of 5 stays as it is because it is below 7.
        /// </summary>
        public void MarkNudgeItemAsShown(NudgeInformation item)
        {
            if (item.ShowFromArchive)
            {
                item.ShowFromArchive = false;
            }
            item.Shown = true;

            SaveNudgeItem(item);

            if (item.TipType == TipType.MotivationalTip)
            {
                // Takes the first pending functional tip in list order, whatever its StartDay.
                var funcTip = NudgingFunctionalCache.Items.FirstOrDefault(x => x.Shown == false && x.Skipped == false);
                if (funcTip != null && funcTip.StartDay >= item.StartDay)
                {
                    funcTip.StartDay -= item.StartDay;
                    SaveNudgeItem(funcTip);
                }
            }
        }


        /// <summary>
        /// Clearing first drops persisted Shown, Skipped and use counts, so the merge below builds
        /// fresh items from the resource. Update then recomputes skip flags before
        /// NudgeResetCompleted listeners are told.
        /// </summary>
        public void ReloadItems()
        {
            ClearCache(NudgingFunctionalCache);
            ClearCache(NudgingMotivationalCache);

            NudgeFunctionalInfo = LoadNudgingInfoList(NudgingFunctionalCache, Resources.Brand.nudgefunctionalinfo);
            NudgeMotivationallInfo = LoadNudgingInfoList(NudgingMotivationalCache, Resources.Brand.nudgemotivationalinfo);

            Update();
            NudgeResetCompleted.Raise(this);
        }


        protected NudgingCache NudgingFunctionalCache
        {
            get { return nudgingFunctionalCacheLazy.Value; }
        }

        protected NudgingCache NudgingMotivationalCache
        {
            get { return nudgingMotivationalCacheLazy.Value; }
        }


        /// <summary>
        /// ExpertLevel marks every motivational tip skipped and saves, which holds until the next
        /// Update recomputes them. Other levels leave motivational flags untouched. Functional
        /// intervals are then rewritten for the given level.
        /// </summary>
        public void SetSkippedStatusOnMotivationalNudges(NudgingLevel nudginglevel)
        {
            if (nudginglevel == NudgingLevel.NoNudgingLevel)
            {
                return;
            }

            if (nudginglevel == NudgingLevel.ExpertLevel)
            {
                foreach (var item in NudgingMotivationalCache.Items)
                {
                    item.Skipped = true;
                }
                NudgingMotivationalCache.Save();
            }
            SetFunctionalNudgingIntervals(nudginglevel);

        }



        /// <summary>
        /// Functional Nudging gets incremented only if not skipped
        /// </summary>
        public void IncrementUseCount(NudgeItem nudgeItem)
        {

            // Only tips for this item that are active and still below their use limit are counted;
            // the Any check avoids a save when nothing matches.
            var countableItems = NudgingFunctionalCache.Items.Where(x => x.NudgeItem == nudgeItem && x.Skipped == false && x.UsedCount < x.UseCountBeforeSkip);
            if (countableItems != null && countableItems.Any())
            {
                UpdateUseCount(countableItems);
            }
        }

        /// <summary>
        /// Returns days since the stored timestamp, scaled by the configured speed factor, which is
        /// 1.0 when unset. Example: 36 real hours with factor 2 gives 3 days. Accelerated mode
        /// returns double.MaxValue so every StartDay test in GetNudgingMessage passes.
        /// </summary>
        public double GetElapsedTimeFromLastNudge()
        {


            // FOR TEST PURPOSE:
            var factor = _config.Configuration.NudgingSpeedFactor ?? 1.0;

            if (_persistenceManager.GetUserSettingAsBool("settings.nudging.accelerated.mode"))
            {
                return double.MaxValue;
            }

            // GET ELAPSED DAYS FROM LAST NUDGE:
            double result = 0;

            var timestamp = _persistenceManager.GetUserSettingAsString("settings.nudging.time.stamp");

            // With no timestamp the result is 0, so only tips with StartDay 0 or less qualify.
            if (timestamp == "")
            {
                return result;
            }


            // Parsed with the invariant culture so the result does not depend on the device
            // locale.
            var lastTime = DateTime.Parse(timestamp, System.Globalization.CultureInfo.InvariantCulture);

            // The difference is taken in ticks against UtcNow and multiplied by the factor before
            // converting to days.
            var ts = TimeSpan.FromTicks((DateTime.UtcNow.Ticks - lastTime.Ticks) * (long)factor);

            result = ts.TotalDays;
            return result;


        }

        /// <summary>
        /// Order of precedence: a motivational archive request, then a functional one, both
        /// regardless of level; then scheduled tips, of which NoNudgingLevel gets none.
        /// </summary>
        public NudgeInformation GetNudgingMessage(NudgingLevel level)
        {

            NudgeInformation item1 = null;
            NudgeInformation item2 = null;

            NudgeInformation item = NudgingMotivationalCache.Items.FirstOrDefault(x => x.ShowFromArchive == true);
            if (item != null)
            {
                return item;
            }
            item = NudgingFunctionalCache.Items.FirstOrDefault(x => x.ShowFromArchive == true);
            if (item != null)
            {
                return item;
            }

            if (level == NudgingLevel.NoNudgingLevel)
            {
                return null;
            }

            // ELAPSED DAYS:
            var days_elapsed = GetElapsedTimeFromLastNudge();

            // ExpertLevel never draws motivational tips; from each cache the first eligible item
            // in list order is taken.
            if (level != NudgingLevel.ExpertLevel)
            {
                item1 = NudgingMotivationalCache.Items.FirstOrDefault(x => x.Shown == false && x.Skipped == false && x.StartDay <= days_elapsed);
            }
            item2 = NudgingFunctionalCache.Items.FirstOrDefault(x => x.Shown == false && x.Skipped == false && x.StartDay <= days_elapsed);

            // When both caches offer a tip, the smaller StartDay wins and functional wins a tie.
            // Example: functional 3 against motivational 7 gives functional; 7 against 7 also
            // gives functional.
            NudgeInformation result = null;

            if (item1 == null)
            {
                result = item2; // could be both null 
            }
            else if (item2 == null)
            {
                result = item1; // could be both null 
            }
            else
            {
                result = ((item2.StartDay <= item1.StartDay) ? item2 : item1);
            }

            // should return null if its not Demo Mode and functional
            if (result != null && !_filterHelper.IsItemFeatured(result))
            {
                result.Shown = true;
                result = null;
            }

            return result;
        }
        #endregion
        #region Private members
        /// <summary>
        /// Plain backing field with no change notification; SetSatisfy and
        /// OnHearingModelPropertyChanged write it, and the quick-button skip rules read it.
        /// </summary>
        private bool _satifyActivated;
        public bool SatisfyActivated
        {
            get
            {
                return _satifyActivated;
            }
            set
            {
                _satifyActivated = value;
            }
        }

        private bool _mixInSupported;
        public bool MixInSupported
        {
            get
            {
                return _mixInSupported;
            }
            set
            {
                _mixInSupported = value;
            }
        }

        /// <summary>
        /// True only when some instrument is connected and the instruments are not charging.
        /// </summary>
        public bool AnyConnectedHearingInstruments
        {
            get
            {
                return _hearingModel.CurrentHearingSystem.AnyConnectedHearingInstruments() && !_hearingModel.CurrentHearingSystem.IsHIsCharging();
            }
        }

        /// <summary>
        /// The old system is unsubscribed before the new one is attached, so the old instruments no
        /// longer trigger Update; flags and skip status are then recomputed for the new system.
        /// </summary>
        private void OnCurrentHearingSystemChanged(
            IHearingSystem oldHearingSystem,
            IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
            SetSatisfy(newHearingSystem);
            SetMixinStatus(newHearingSystem);
            Update();

        }

        /// <summary>
        /// An instrument that is not in use counts as Satisfy activated; otherwise its own flag is
        /// used. When true, the quick-button tips are skipped.
        /// </summary>
        private void SetSatisfy(IHearingSystem hearingSystem)
        {
            var hearingInstrument = hearingSystem.GetHearingInstrumentWithBestAvailableState();
            SatisfyActivated = (hearingInstrument.IsInUse == false) || hearingInstrument.SatisfyActivated;
        }

        /// <summary>
        /// MixInSupported is true whenever RunningOnDroid is false; the hearingSystem argument is
        /// not read.
        /// </summary>
        private void SetMixinStatus(IHearingSystem hearingSystem)
        {
            MixInSupported = !_hearingModel.RunningOnDroid;
        }

        /// <summary>
        /// Both instruments' property changes and the system's configuration and fitting events are
        /// wired here, and DetachFromHearingSystem must remove exactly these handlers.
        /// </summary>
        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;
            _hearingSystem.HILeft.PropertyChanged += OnHearingModelPropertyChanged;
            _hearingSystem.HIRight.PropertyChanged += OnHearingModelPropertyChanged;

            _hearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;
            _hearingSystem.HearingSystemFittingChanged += OnHearingSystemFittingChanged;
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHearingModelPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHearingModelPropertyChanged;

            oldHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
            oldHearingSystem.HearingSystemFittingChanged -= OnHearingSystemFittingChanged;
        }

        /// <summary>
        /// A change to the Single configuration does not run Update; any other configuration does.
        /// </summary>
        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystemConfiguration != HearingSystemConfiguration.Single)
            {
                Update();
            }
        }

        private void OnHearingSystemFittingChanged()
        {
            Update();
        }

        /// <summary>
        /// Satisfy changes are handled first, even in demo mode. Instrument State changes are
        /// ignored in demo mode unless the demo-mode nudging setting is on.
        /// </summary>
        private void OnHearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hi = sender as IHearingInstrument;

            // Only a real change of the flag re-evaluates quick-button tips, without the full
            // Update.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SatisfyActivated))
            {
                if (SatisfyActivated != hi.SatisfyActivated)
                {
                    SatisfyActivated = hi.SatisfyActivated;
                    SetSkippedStatusOnQuickButtons();
                }
            }


            // only interact with nudging in real mode this is done to fix the demo mode misusage on nudging
            if (!_persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode") && DemoModeHelper.IsInDemoMode == true)
            {
                return;
            }


            // On a State change while fully connected, the instrument's LastFittedId is compared
            // with the stored one. A first id is stored, flushed and followed by Update. A
            // different id runs Update and stores the new id, and a matching id does nothing.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State))
            {
                if (_hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
                {
                    var LastHIId = _persistenceManager.GetUserSettingAsString("settings.nudging.last.fitted.id");

                    if ((LastHIId == ""))
                    {
                        _persistenceManager.SetUserSetting("settings.nudging.last.fitted.id",
                            Convert.ToString(hi.LastFittedId));
                        _persistenceManager.FlushUserSettings();
                        Update();
                        return;
                    }

                    if (LastHIId != Convert.ToString(hi.LastFittedId))
                    {
                        Update();
                        _persistenceManager.SetUserSetting("settings.nudging.last.fitted.id",
                            Convert.ToString(hi.LastFittedId));
                    }
                }
            }
        }


        /// <summary>
        /// Empties and saves the persisted list; used by ReloadItems and by the recovery path of
        /// LoadNudgingInfoList.
        /// </summary>
        private void ClearCache(NudgingCache cache)
        {
            cache.Items.Clear();
            cache.Save();
        }

        /// <summary>
        /// Deserializes the brand resource JSON into descriptors and hands them to the merging
        /// overload.
        /// </summary>
        private ObservableCollection<NudgeInformation> LoadNudgingInfoList(NudgingCache cache, string list)
        {
            var jsonList = (ObservableCollection<NudgeDescriptor>)JsonConvert.DeserializeObject(
                list,
                typeof(ObservableCollection<NudgeDescriptor>));

            return LoadNudgingInfoList(cache, jsonList);
        }



        /// <summary>
        /// Each descriptor is matched to a persisted item by NudgeKey or NudgeKeyHeader. A match is
        /// refreshed from the descriptor and reused, so its runtime state is kept; otherwise a new
        /// item is built. If anything throws, the cache is wiped and rebuilt from descriptors
        /// alone.
        /// </summary>
        private ObservableCollection<NudgeInformation> LoadNudgingInfoList(NudgingCache cache,
            ObservableCollection<NudgeDescriptor> jsonlist)
        {
            if (cache == null)
            {
                throw new System.ArgumentNullException("cache");
            }

            try
            {
                var items = jsonlist
                .Select(i =>
                {
                    // the check on NudgeKeyHeader is neded for adjust key header in resource in case of run error startup 
                    var info = cache.Items.FirstOrDefault(x => x.NudgeKey == i.NudgeKey || x.NudgeKeyHeader == i.NudgeKeyHeader);

                    if (info != null)
                    {
                        UpdateItem(info, i);
                        return info;
                    }
                    return new NudgeInformation(i);
                })
                .ToList();

                // The merged items go into the cache and are saved before the cache's collection
                // is returned.
                cache.Reload(items);
                cache.Save();

                return cache.Items;
            }
            catch (Exception err)
            {
                // Recovery discards persisted state, so every descriptor becomes a new item
                // without Shown, Skipped or use counts.
                try
                {
                    logger.Warn(err, "We need to cleanup the Cache and start over again");
                    // We do this to clean up the Caches for backwards compatibility
                    ClearCache(cache);
                    cache.Reload(jsonlist.Select(i => new NudgeInformation(i)).ToList());
                    cache.Save();
                    return cache.Items;
                }
                catch (Exception err2)
                {
                    var msg = "Deserilization crashed - has the NudgeInformation class or the json file been changed ??";
                    logger.Error(err, msg);
                    // The log entry carries the first error while the thrown exception wraps the
                    // second.
                    throw new Exception(msg, err2);
                }
            }
        }



        /// <summary>
        /// Picks streaming tip text keys by configuration and by the first dot-separated part of
        /// AppSystemVersion. Below 11 it picks the OldOS key, 11 or 12 the plain key, and 13 or
        /// more the IOS13 key. Example: 12.4 gives 12 and the plain routing key. Convert.ToInt16
        /// throws if that part is not numeric.
        /// </summary>
        private void AdjustMixinAssets(NudgeInformation info)
        {
            var appSystemFirstDigit = Convert.ToInt16(_appInfo.AppSystemVersion.Split('.')[0]);

            // Both_Bonded and Both_Dual use the Single variants; every other configuration uses
            // the plain ones.
            if (_hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Both_Bonded ||
                _hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Both_Dual)
            {
                info.NudgeKeyHeader = "HelpChapterTitleStreamingSingle";
                info.NudgeKey = appSystemFirstDigit < 11 ? "NudgingMotivationalBodyStreamingRoutingOldOSSingle" :
                    "NudgingMotivationalBodyStreamingRoutingSingle";

                if (appSystemFirstDigit >= 13)
                {
                    info.NudgeKey = "NudgingMotivationalBodyStreamingRoutingSingleIOS13";
                }

            }
            else
            {
                info.NudgeKeyHeader = "HelpChapterTitleStreaming";
                info.NudgeKey = appSystemFirstDigit < 11 ? "NudgingMotivationalBodyStreamingRoutingOldOS" :
                    "NudgingMotivationalBodyStreamingRouting";

                if (appSystemFirstDigit >= 13)
                {
                    info.NudgeKey = "NudgingMotivationalBodyStreamingRoutingIOS13";
                }
            }
        }

        // NOTE: We do NOT copy Shown here. Shown is only modified by the system. Not updated from the origin json file.
        private void UpdateItem(NudgeInformation info, NudgeDescriptor desc)
        {
            info.NudgeKeyHeader = desc.NudgeKeyHeader;
            info.NudgeKey = desc.NudgeKey;
            info.NudgeImage = desc.NudgeImage;
            info.TipType = desc.TipType;
            info.NudgeItem = desc.NudgeItem;
            info.StartDay = desc.StartDay;
            info.EnvironmentID = desc.EnvironmentID;
            info.Satisfy = desc.Satisfy;
            info.UseCountBeforeSkip = desc.UseCountBeforeSkip;
            info.GuidingTipGroup = desc.GuidingTipGroup;
        }


        /// <summary>
        /// The cache is chosen by TipType and the slot found by NudgeKey; the item replaces that
        /// slot and the whole cache is saved.
        /// </summary>
        private void SaveNudgeItem(NudgeInformation item)
        {
            var cache = (item.TipType == TipType.FunctionalTip) ? NudgingFunctionalCache : NudgingMotivationalCache;

            var existingItem = cache.Items.FirstOrDefault(x => x.NudgeKey == item.NudgeKey);
            var index = cache.Items.IndexOf(existingItem);
            cache.Items[index] = item;

            cache.Save();
        }


        private void ResetShownFromArchives(NudgingCache cache)
        {
            foreach (var nFunc in cache.Items)
            {
                nFunc.ShowFromArchive = false;
            }

            cache.Save();
        }

        /// <summary>
        /// Marks every item in both caches skipped and unconfigured; Update relies on this baseline
        /// so only tips re-enabled by its later steps end up active.
        /// </summary>
        private void ResetNudgeItems()
        {
            ResetNudgeItems(NudgingFunctionalCache);
            ResetNudgeItems(NudgingMotivationalCache);
        }

        private void ResetNudgeItems(NudgingCache cache)
        {
            foreach (var nFunc in cache.Items)
            {
                nFunc.Skipped = true;
                nFunc.Configured = false;
            }

            cache.Save();
        }

        /// <summary>
        /// Steps run as reset, motivational, permanent functional, program-bound, assist tab, then
        /// quick buttons, and each step saves its cache. A later step can override an earlier one
        /// for the same item.
        /// </summary>
        private void Update()
        {
            ResetNudgeItems();
            SetSkippedStatusOnMotivationalItems();
            SetSkippedStatusOnPermanentItems();
            SetSkippedStatusOnPrograms();
            SetSkippedStatusOnAssistTab();
            SetSkippedStatusOnQuickButtons();
        }

        /// <summary>
        /// Demo mode always enables the assist tip. Otherwise None or Unknown availability disables
        /// it and any other value enables it.
        /// </summary>
        private void SetSkippedStatusOnAssistTab()
        {
            var item = NudgingFunctionalCache.Items.FirstOrDefault(x => x.NudgeItem == NudgeItem.AssistAndRemoteTab);
            if (item != null)
            {
                if ((DemoModeHelper.IsInDemoMode == true))
                {
                    item.Configured = true;
                    item.Skipped = false;
                }
                else
                {
                    if ((cloudAvailability == Cloud.CloudAvailabilityInfo.None)
                         || (cloudAvailability == Cloud.CloudAvailabilityInfo.Unknown))
                    {
                        item.Configured = false;
                        item.Skipped = true;
                    }
                    else
                    {
                        item.Configured = true;
                        item.Skipped = false;
                    }
                }
                NudgingFunctionalCache.Save();
            }
        }

        /// <summary>
        /// The battery tips exclude each other: with battery charging supported the rechargeable
        /// tip is active and the non-rechargeable one skipped, and the reverse without it. Mixin
        /// follows MixInSupported, and every other motivational tip is enabled.
        /// </summary>
        private void SetSkippedStatusOnMotivationalItems()
        {
            var hasCustomBattery = _chargingManager.BatteryChargingSupported;

            foreach (var motivationNudgingInfo in NudgingMotivationalCache.Items)
            {
                switch (motivationNudgingInfo.NudgeItem)
                {
                    case NudgeItem.Mixin:
                        {
                            motivationNudgingInfo.Skipped = !MixInSupported;
                            motivationNudgingInfo.Configured = MixInSupported;

                            // Text keys are rewritten only when RunningOnDroid is false, using the
                            // current configuration and system version.
                            if (_hearingModel.RunningOnDroid == false)
                            {
                                AdjustMixinAssets(motivationNudgingInfo);
                            }
                            break;
                        }
                    case NudgeItem.NonRechargeableBatteryPresent:
                        {

                            motivationNudgingInfo.Skipped = hasCustomBattery;
                            motivationNudgingInfo.Configured = !hasCustomBattery;
                            break;

                        }
                    case NudgeItem.RechargeableBatteryPresent:
                        {

                            motivationNudgingInfo.Skipped = !hasCustomBattery;
                            motivationNudgingInfo.Configured = hasCustomBattery;
                            break;
                        }
                    default:
                        {
                            motivationNudgingInfo.Skipped = false;
                            motivationNudgingInfo.Configured = true;
                            break;
                        }
                }

            }
            NudgingMotivationalCache.Save();
        }

        /// <summary>
        /// ProgramOverViewThumb, SoundEnhancer and TopCaroussel are always enabled. The Cards tip
        /// is skipped when exactly one program definition is available. Other functional items keep
        /// whatever state they have at this step.
        /// </summary>
        private void SetSkippedStatusOnPermanentItems()
        {
            foreach (var funcNudgingInfo in NudgingFunctionalCache.Items)
            {
                if ((funcNudgingInfo.NudgeItem == NudgeItem.ProgramOverViewThumb) ||
                    (funcNudgingInfo.NudgeItem == NudgeItem.SoundEnhancer) ||
                    (funcNudgingInfo.NudgeItem == NudgeItem.TopCaroussel))
                {
                    funcNudgingInfo.Skipped = false;
                    funcNudgingInfo.Configured = true;
                }
                if (funcNudgingInfo.NudgeItem == NudgeItem.Cards) //cards
                {
                    var userIsSingle = _programManager.AvailableProgramDefinitions.Count == 1;
                    funcNudgingInfo.Skipped = userIsSingle;
                    funcNudgingInfo.Configured = !userIsSingle;
                }
            }
            NudgingFunctionalCache.Save();
        }

        /// <summary>
        /// A functional tip is enabled when its EnvironmentID matches an available program's
        /// EnvironmentId. ToArray snapshots the matches so assigning into Items during the loop
        /// does not disturb enumeration.
        /// </summary>
        private void SetSkippedStatusOnPrograms()
        {
            foreach (var progInfo in _programManager.AvailableProgramDefinitions)
            {
                var matchingItems = NudgingFunctionalCache.Items.Where(x => x.EnvironmentID == progInfo.EnvironmentId);
                foreach (var item in matchingItems.ToArray())
                {
                    if (item != null)
                    {
                        var index = NudgingFunctionalCache.Items.IndexOf(item);
                        item.Skipped = false;
                        item.Configured = true;
                        NudgingFunctionalCache.Items[index] = item;
                    }
                }
            }
            NudgingFunctionalCache.Save();
        }

        /// <summary>
        /// For each program, the adjustments of its environment are mapped to functional tips by
        /// comparing the NudgeItem enum's integer value with the adjustment's number. Matches are
        /// skipped when SatisfyActivated is true and enabled when false, and only items whose
        /// Skipped differs are touched.
        /// </summary>
        private void SetSkippedStatusOnQuickButtons()
        {
            foreach (var i in _programManager.AvailableProgramDefinitions)
            {
                var adjustments = _smartManager.GetAdjustmentFromEnvironment(i.Index, (int)i.EnvironmentId).Adjustments;

                foreach (var a in adjustments)
                {
                    var matchingItems = NudgingFunctionalCache.Items.Where(x => Convert.ToInt32(x.NudgeItem) == a.NudgeItem);
                    foreach (var item in matchingItems.ToArray())
                    {
                        if (item != null)
                        {
                            var index = NudgingFunctionalCache.Items.IndexOf(item);
                            if (item.Skipped != SatisfyActivated)
                            {
                                item.Skipped = SatisfyActivated;
                                item.Configured = !SatisfyActivated;
                                NudgingFunctionalCache.Items[index] = item;
                            }

                        }
                    }

                }
            }


            // QuickButtonsAll is set from SatisfyActivated whatever adjustments exist.
            var item2 = NudgingFunctionalCache.Items.FirstOrDefault(x => x.NudgeItem == NudgeItem.QuickButtonsAll);
            if (item2 != null)
            {
                var index = NudgingFunctionalCache.Items.IndexOf(item2);
                item2.Skipped = SatisfyActivated;
                item2.Configured = !SatisfyActivated;
                NudgingFunctionalCache.Items[index] = item2;
            }

            NudgingFunctionalCache.Save();
        }

        /// <summary>
        /// Rewrites StartDay of every functional item by its position. ExpertLevel gives index 0 a
        /// value of 1, odd indices 3 and even indices 4, so 1, 3, 4, 3, 4. Any other level gives 10
        /// first and 7 for the rest, and NoNudgingLevel leaves values untouched.
        /// </summary>
        private void SetFunctionalNudgingIntervals(NudgingLevel level)
        {
            if (level == NudgingLevel.NoNudgingLevel)
            {
                return;
            }

            var date = 0;

            for (int i = 0; i < NudgingFunctionalCache.Items.Count; i++)
            {
                // FIRST ONE HAS 10 DAYS (MIXED LEVEL) AND 1 DAY (FUNC LEVEL)
                if (i == 0)
                {
                    date = (level == NudgingLevel.ExpertLevel ? OnlyFuncNudgeDelayFirst : MixedNudgeDelayFirst);
                }
                else
                {
                    var day = ((i % 2) == 0) ? OnlyFuncNudgeLongDelayLast : OnlyFuncNudgeShortDelayLast;
                    date = (level == NudgingLevel.ExpertLevel ? day : MixedNudgeDelayLast);
                }

                NudgingFunctionalCache.Items[i].StartDay = date;
            }

            NudgingFunctionalCache.Save();
        }

        /// <summary>
        /// Functional Nudging get incremented only if not skipped
        /// </summary>
        public void IncrementUseCount(uint environmentID)
        {
            // Same rule as the NudgeItem overload, but the tips are chosen by environment.
            var countableItems = NudgingFunctionalCache.Items.Where(x => x.EnvironmentID == environmentID && x.Skipped == false && x.UsedCount < x.UseCountBeforeSkip);
            if (countableItems != null && countableItems.Any())
            {
                UpdateUseCount(countableItems);
            }
        }

        /// <summary>
        /// Each counted use increments UsedCount, and reaching UseCountBeforeSkip marks the tip
        /// skipped. Example: with a limit of 3, the third use sets UsedCount to 3 and Skipped to
        /// true, so callers' filters exclude it afterwards. One save covers all items.
        /// </summary>
        private void UpdateUseCount(IEnumerable<NudgeInformation> items)
        {
            foreach (var item in items)
            {
                item.UsedCount++;
                if (item.UsedCount >= item.UseCountBeforeSkip)
                {
                    item.Skipped = true;
                }
            }

            NudgingFunctionalCache.Save();
        }


        #endregion
    }
}
