/*
 * Models a two-sided hearing system that holds one left and one right instrument and derives from
 * their states a configuration (binaural, monaural left or right, or none), along with aggregate
 * queries and coordinated actions such as program selection, melodies and snapshots. The
 * constructor builds each side from the persisted settings locked to that side, or as a fresh
 * instrument, and then subscribes to instrument and program events. Those handlers persist
 * instrument JSON through the persistence manager, raise HearingSystemConfigurationChanged once
 * the connected set settles, and clear per-instrument FittingChanged flags. After a program change
 * completes, gain info and standard features are aligned between the two sides when the system is
 * binaural and fully connected.
 */
namespace Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using CyveZo.App.Accessory;
    using Common;
    using Common.Logging;
    using BLE.HI.BaseTypes;
    using Model.Configuration;
    using Persistence;
    using CyveZo.App.Tracing;

    /// <summary>
    /// The public views HILeft, HIRight and HearingInstruments are marked JsonIgnore, so JSON reads
    /// and writes the two instruments through the private hiLeft and hiRight fields.
    /// </summary>
    public class HearingSystem : NotifyPropertyChangedBase, IHearingSystem
    {
        /// <summary>
        /// One logger is shared by every HearingSystem instance.
        /// </summary>
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HearingSystem>();
        private readonly ITracer _tracer;
        private readonly IPersistenceManager _persistenceManager;
        private readonly ConfigurationManager _configurationManager;
        private readonly IDemoModeConfiguration _demoModeConfiguration;
        /// <summary>
        /// Gates most side effects. In demo mode, property changes are not persisted,
        /// ForgetHearingSystemConfiguration does nothing, and configuration events are raised on
        /// every state change instead of waiting for a fully connected system.
        /// </summary>
        private readonly bool _demoMode;
        /// <summary>
        /// Keys are the sender's runtime type name concatenated with a property name, for
        /// properties found to be unpersistable. This code only adds entries, so each such key is
        /// resolved by reflection just once.
        /// </summary>
        private readonly List<string> _ignoredPropertiesCache = new List<string>();
        /// <summary>
        /// The configuration last announced through HearingSystemConfigurationChanged. Each
        /// announcing path compares against it first, so the event fires only when the value
        /// actually changes.
        /// </summary>
        private HearingSystemConfiguration _oldHearingSystemConfiguration;
        /// <summary>
        /// Side of the instrument whose State most recently became Connected.
        /// GetHearingInstrumentWithBestAvailableState reads it to alternate between the sides. The
        /// Right default means the first pick with both connected and neither charging is left.
        /// </summary>
        private HearingInstrumentSide _lastConnectedSide = HearingInstrumentSide.Right;

        /// <summary>
        /// Serialized even though it is private; swapped only by UnitTest_SetHearingInstruments.
        /// </summary>
        [JsonProperty]
        private HearingInstrument hiLeft;
        /// <summary>
        /// Same as hiLeft, for the right side.
        /// </summary>
        [JsonProperty]
        private HearingInstrument hiRight;

        // It prevents us from making a cascade of alignment actions.
        private bool aligningIsAutoDAIManualProgram;

        /// <summary>
        /// The fields must be assigned before the instruments are created, because
        /// CreateHearingInstrument reads _persistenceManager, _demoModeConfiguration and OwnerHM.
        /// Attaching comes after both sides exist, since HearingInstruments reads both fields.
        /// </summary>
        public HearingSystem(IHearingModel owner, ITracer tracer, IPersistenceManager persistenceManager, ConfigurationManager configurationManager, bool demoMode, IDemoModeConfiguration demoModeConfiguration)
        {
            Logger.Debug("HearingSystem Constructor DemoMode: {0}", demoMode);

            OwnerHM = owner;
            _tracer = tracer;
            _persistenceManager = persistenceManager;
            _configurationManager = configurationManager;
            _demoMode = demoMode;
            _demoModeConfiguration = demoModeConfiguration;

            // Left is created before right, so the persistence lock for the left side is queried
            // first.
            hiLeft = CreateHearingInstrument(HearingInstrumentSide.Left, demoMode);
            hiRight = CreateHearingInstrument(HearingInstrumentSide.Right, demoMode);

            // Wires the instrument and program handlers; without this nothing would persist or
            // announce configuration changes.
            AttachHearingInstruments(HearingInstruments);
            // Records the configuration of the instruments as loaded, so a system restored as
            // Binaural is not announced again when they later connect with the same configuration.
            _oldHearingSystemConfiguration = Configuration;
        }

        /// <summary>
        /// The form the hearing model builds its demo and live systems with: the services come from
        /// Singleton, the demo setup from the JSON text, and the owner is set afterwards through
        /// OwnerHM.
        /// </summary>
        public HearingSystem(bool demoMode, string demoModeConfigurationJSON)
            : this(null, Singleton.GetSingleton<ITracer>(), Singleton.GetSingleton<IPersistenceManager>(), Singleton.GetSingleton<ConfigurationManager>(),
                demoMode, string.IsNullOrEmpty(demoModeConfigurationJSON) ? null : new JsonDemoModeConfiguration(demoModeConfigurationJSON))
        {
        }

        /// <summary>
        /// The constructor Newtonsoft.Json uses when deserializing a HearingSystem. It only logs:
        /// it assigns no services and attaches no handlers, so the object holds whatever JSON fills
        /// into hiLeft and hiRight.
        /// </summary>
        [JsonConstructor]
        public HearingSystem(int m, int dummy)
        {
            Logger.Debug("HearingSystem JsonConstructor");
            dummy = dummy;
        }

        /// <summary>
        /// Removes this system's handlers from both instruments and their programs when the object
        /// is finalized.
        /// </summary>
        ~HearingSystem()
        {
            DetachHearingInstruments(HearingInstruments);
        }

        /// <summary>
        /// Raised with the new configuration when the announced value in
        /// _oldHearingSystemConfiguration changes, including to None on forget or on a foreign
        /// instrument connecting.
        /// </summary>
        public event HearingSystemConfigurationChanged HearingSystemConfigurationChanged;
        /// <summary>
        /// Raised when connected instruments had FittingChanged set and those flags are cleared
        /// without a configuration change, when an auto-DAI manual program change is handled, or on
        /// demand in demo mode.
        /// </summary>
        public event HearingSystemFittingChanged HearingSystemFittingChanged;

        /// <summary>
        /// Required by the sound enhancer and tinnitus checks whenever any instrument is paired,
        /// and by the demo binding. CheckHearingSystemConfiguration returns early while it is null.
        /// </summary>
        [JsonIgnore]
        internal IHearingModel OwnerHM { get; set; }

        /// <summary>
        /// Builds a new two-element list on each access, left first and then right. This order is
        /// why FirstOrDefault-based helpers and PlayMelody prefer the left side.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<IHearingInstrument> HearingInstruments =>
            new List<IHearingInstrument> { HILeft, HIRight };

        [JsonIgnore]
        public IHearingInstrument HILeft => hiLeft;

        [JsonIgnore]
        public IHearingInstrument HIRight => hiRight;

        /// <summary>
        /// Both steps act only on paired instruments, meaning any state other than NotUsed. The
        /// program changes for all such instruments run concurrently and are awaited before any
        /// settings are applied, so the settings land on the newly selected program.
        /// </summary>
        public async Task ApplySnapshot(HearingInstrumentSnapshot snapshot)
        {
            if (snapshot.ContentsFlag.HasFlag(SnapshotContents.Program))
            {
                // Apply program change.
                await Task
                    .WhenAll(
                        GetPairedHearingInstruments()
                            .Select(e => (e as HearingInstrument).ApplyProgramChange(snapshot)));
            }

            // Apply settings only.
            // No sync with HI.  Just the in-memory structure.
            await Task
                    .WhenAll(
                        GetPairedHearingInstruments()
                            .Select(e => (e as HearingInstrument).ApplySnapshot(snapshot)));
        }

        /// <summary>
        /// Same value as the Configuration property, exposed as a method.
        /// </summary>
        public HearingSystemConfiguration GetHearingSystemConfiguration() => Configuration;

        /// <summary>
        /// Recomputed from IsInUse on every read and never cached. For example, left in use and
        /// right not gives MonauralLeft; neither in use gives None.
        /// </summary>
        public HearingSystemConfiguration Configuration
        {
            get
            {
                if (HILeft.IsInUse && HIRight.IsInUse)
                {
                    return HearingSystemConfiguration.Binaural;
                }

                if (HILeft.IsInUse)
                {
                    return HearingSystemConfiguration.MonauralLeft;
                }

                if (HIRight.IsInUse)
                {
                    return HearingSystemConfiguration.MonauralRight;
                }

                return HearingSystemConfiguration.None;
            }
        }

        /// <summary>
        /// Resets both instruments regardless of state. It announces None only if the last
        /// announced configuration was something else, so repeated calls raise the event at most
        /// once.
        /// </summary>
        public void ForgetHearingSystemConfiguration()
        {
            Logger.Trace("ForgetHearingSystemConfiguration");

            if (_demoMode)
            {
                return;
            }

            foreach (var hi in HearingInstruments.Cast<HearingInstrument>())
            {
                hi.Reset();
            }

            // Notify of configuration change
            if (_oldHearingSystemConfiguration != HearingSystemConfiguration.None)
            {
                _oldHearingSystemConfiguration = HearingSystemConfiguration.None;
                HearingSystemConfigurationChanged?.Invoke(HearingSystemConfiguration.None);
            }
        }

        /// <summary>
        /// Any side value other than Left yields the right instrument.
        /// </summary>
        public IHearingInstrument GetHearingInstrumentForSide(HearingInstrumentSide side)
        {
            // HearingInstrumentSide.Left or HearingInstrumentSide.Right.
            return side == HearingInstrumentSide.Left ? hiLeft : hiRight;
        }

        /// <summary>
        /// Rejects a null identifier or one whose length differs from HearingGlobals.HIIDLength
        /// with ArgumentException. Otherwise it returns the first instrument, left before right,
        /// whose Info.HIID matches by CompareHIIDs, or null when neither matches.
        /// </summary>
        public IHearingInstrument GetHearingInstrumentWithHIID(byte[] hiid)
        {
            if (hiid == null || hiid.Length != HearingGlobals.HIIDLength)
            {
                throw new ArgumentException();
            }

            return HearingInstruments.FirstOrDefault(hi => HearingInstrumentInfo.CompareHIIDs(hi.Info.HIID, hiid));
        }

        /// <summary>
        /// Here "paired" covers every state except NotUsed, so Connecting and Connected instruments
        /// also count.
        /// </summary>
        public bool AnyPairedHearingInstruments()
        {
            return HearingInstruments.Any(hi => hi.State != HearingInstrumentState.NotUsed);
        }

        public bool AnyConnectingHearingInstruments()
        {
            return HearingInstruments.Any(hi => hi.State == HearingInstrumentState.Connecting);
        }

        public bool AnyConnectedHearingInstruments()
        {
            return HearingInstruments.Any(hi => hi.State == HearingInstrumentState.Connected);
        }

        /// <summary>
        /// Checks both instruments, including unused ones. It is true only when each one reports
        /// charging support and is currently Charging.
        /// </summary>
        public bool IsHIsCharging()
        {
            return HearingInstruments.All(hi => hi.BatteryChargingSupported && hi.BatteryChargerState == HIBatteryChargerState.Charging);
        }

        /// <summary>
        /// True when at least one instrument supports charging and reports Charging. Unused
        /// instruments are not excluded.
        /// </summary>
        public bool IsAnyHIsCharging()
        {
            return HearingInstruments.Any(hi => hi.BatteryChargingSupported && hi.BatteryChargerState == HIBatteryChargerState.Charging);
        }

        /// <summary>
        /// True if either instrument's Info marks it as OTC. Used to skip gain alignment.
        /// </summary>
        public bool AnyInstrumentsOTC()
        {
            return HearingInstruments.Any(hi => hi.Info.IsOTC);
        }

        /// <summary>
        /// For Binaural, both must be Connected. For a monaural configuration, the used side must
        /// be Connected and the other must be exactly NotUsed. For example, MonauralLeft with right
        /// still Paired returns false.
        /// </summary>
        public bool HearingSystemFullyConnected()
        {
            var hearingSystemConfiguration = Configuration;

            if (hearingSystemConfiguration == HearingSystemConfiguration.None)
            {
                return false;
            }

            if (hearingSystemConfiguration == HearingSystemConfiguration.Binaural)
            {
                return HearingInstruments.All(hi => hi.State == HearingInstrumentState.Connected);
            }

            if (hearingSystemConfiguration == HearingSystemConfiguration.MonauralLeft)
            {
                return hiLeft.State == HearingInstrumentState.Connected && hiRight.State == HearingInstrumentState.NotUsed;
            }

            // Only MonauralRight reaches this point.
            return hiLeft.State == HearingInstrumentState.NotUsed && hiRight.State == HearingInstrumentState.Connected;
        }

        /// <summary>
        /// Returns left when it is paired, otherwise right if paired, otherwise null.
        /// </summary>
        public IHearingInstrument GetPairedHearingInstrument()
        {
            return HearingInstruments.FirstOrDefault(hi => hi.State != HearingInstrumentState.NotUsed);
        }

        /// <summary>
        /// Returns a new list, so callers can iterate it while instrument states change.
        /// </summary>
        public IReadOnlyList<IHearingInstrument> GetPairedHearingInstruments()
        {
            return HearingInstruments.Where(hearingInstrument => hearingInstrument.State != HearingInstrumentState.NotUsed).ToList();
        }

        /// <summary>
        /// Returns left when it is Connected, otherwise right if Connected, otherwise null.
        /// </summary>
        public IHearingInstrument GetConnectedHearingInstrument()
        {
            return HearingInstruments.FirstOrDefault(hi => hi.State == HearingInstrumentState.Connected);
        }

        public IReadOnlyList<IHearingInstrument> GetConnectedHearingInstruments()
        {
            return HearingInstruments.Where(hearingInstrument => hearingInstrument.State == HearingInstrumentState.Connected).ToList();
        }

        /// <summary>
        /// With both Connected, a non-charging side is preferred. If neither or both are charging,
        /// the choice alternates, returning the side opposite the last one to connect. For example,
        /// both connected with right charging gives left, and both charging gives right.
        /// </summary>
        public IHearingInstrument GetHearingInstrumentWithBestAvailableState()
        {
            if (hiLeft.State == HearingInstrumentState.Connected &&
                hiRight.State == HearingInstrumentState.Connected)
            {
                // Now get the latest battery update for the instrument that is not charging
                if (IsAnyHIsCharging())
                {
                    if (hiLeft.BatteryChargerState != HIBatteryChargerState.Charging)
                    {
                        return hiLeft;
                    }
                    else
                    {
                        return hiRight;
                    }
                }
                else
                {
                    if (_lastConnectedSide == HearingInstrumentSide.Right)
                    {
                        return hiLeft;
                    }
                    else
                    {
                        return hiRight;
                    }
                }
            }
            
            // Not both Connected: picks the instrument whose State has the larger enum value, with
            // ties going to left. The result therefore depends on the declaration order of
            // HearingInstrumentState.
            return hiRight.State > hiLeft.State ? hiRight : hiLeft;
        }

        /// <summary>
        /// Combines flags over both instruments, whatever their state. Two rechargeable instruments
        /// give RechargeableOnly; one rechargeable and one not gives RechargeableOnly combined with
        /// NonRechargeableOnly.
        /// </summary>
        public HearingSystemBatterySetup GetHearingSystemBatterySetup()
        {
            HearingSystemBatterySetup hearingSystemBatterySetup = HearingSystemBatterySetup.NoBatteries;
            foreach (var hearingInstrument in HearingInstruments)
            {
                if (((HearingInstrument)hearingInstrument).BatteryChargingSupported)
                {
                    hearingSystemBatterySetup = hearingSystemBatterySetup | HearingSystemBatterySetup.RechargeableOnly;
                }
                else
                {
                    hearingSystemBatterySetup = hearingSystemBatterySetup | HearingSystemBatterySetup.NonRechargeableOnly;
                }
            }
            return hearingSystemBatterySetup;
        }

        public bool AnyConnectedDevices()
        {
            return HearingInstruments.Any(hi => hi.IsDeviceConnected);
        }

        /// <summary>
        /// True when nothing is paired, or when any paired instrument is not yet Connected (for
        /// example, still Connecting). When every paired instrument is Connected, it is true only
        /// if one of them has a device that is not connected.
        /// </summary>
        public bool AnyConnectivityIssues()
        {
            if (AnyPairedHearingInstruments())
            {
                if (!HearingInstruments.Any(hi => hi.State != HearingInstrumentState.NotUsed && hi.State != HearingInstrumentState.Connected))
                {
                    return HearingInstruments.Any(hi => hi.State == HearingInstrumentState.Connected && hi.HasDevice && !hi.IsDeviceConnected);
                }
            }

            return true;
        }

        /// <summary>
        /// Only Connected instruments are considered; the BatteryLevel value of any other state is
        /// ignored.
        /// </summary>
        public bool AnyEmptyBatteries()
        {
            return HearingInstruments.Any(hi => hi.State == HearingInstrumentState.Connected && hi.BatteryLevel == 1);
        }

        /// <summary>
        /// The null-conditional guard treats a null entry as not low.
        /// </summary>
        public bool AnyLowBatteries()
        {
            return GetConnectedHearingInstruments().Any(x => x?.IsBatteryLevelLow ?? false);
        }

        /// <summary>
        /// Acts on both instruments whatever their state. An instrument whose selected program is
        /// an auto program keeps it unless forceProgramChange is set. The trace channels opened
        /// here are finished in OnProgramChangeCompleted.
        /// </summary>
        public void SetSelectedProgramIndex(ProgramIndex programIndex, bool forceProgramChange = false)
        {
            var operationName = "HearingSystem.SetSelectedProgramIndex";
            _tracer.Log("ProgramChange", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");
            Logger.Trace("SetSelectedProgramIndex: {0} ForceProgramChange: {1}", programIndex, forceProgramChange);
            foreach (var hearingInstrument in HearingInstruments)
            {
                // If in autoprogram mode do nothing.
                if (!hearingInstrument.GetSelectedProgram().IsAutoProgram | forceProgramChange)
                {
                    hearingInstrument.SelectedProgramIndex = programIndex;
                }
            }
            _tracer.Log("ProgramChange", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
        }

        /// <summary>
        /// Renames only when the whole configured system is connected. A monaural system qualifies,
        /// but a binaural one with a single side connected is left unchanged.
        /// </summary>
        public void SetProgramName(string programName, ProgramIndex programIndex)
        {
            Logger.Trace("SetProgramName: {0} ProgramIndex: {1}", programName, programIndex);

            if (HearingSystemFullyConnected())
            {
                foreach (var hearingInstrument in GetConnectedHearingInstruments())
                {
                    hearingInstrument.GetProgramForIndex(programIndex).Name = programName;
                }
            }
        }

        /// <summary>
        /// Relies on GainInfo equality. Even with both sides Connected, it is false unless the
        /// configuration is Binaural.
        /// </summary>
        public bool IsGainInfoMisaligned()
        {
            return Configuration == HearingSystemConfiguration.Binaural && HearingSystemFullyConnected() && (hiLeft.GainInfo != hiRight.GainInfo);
        }

        /// <summary>
        /// Both results start as clones of the left info. Bass and Treble take the lower of the two
        /// sides, for example left Bass 3 and right Bass -2 give -2 on both. Middle does the same
        /// only when both sides support it. Any field not merged keeps the left value in both
        /// results.
        /// </summary>
        private (GainInfo gainInfoLeft, GainInfo gainInfoRight) CreateAlignedGainInfo(GainInfo gainInfoLeft, GainInfo gainInfoRight)
        {
            var gainInfo = (gainInfoLeft.Clone(), gainInfoLeft.Clone());
            gainInfo.Item1.Bass = gainInfo.Item2.Bass = Math.Min(gainInfoLeft.Bass, gainInfoRight.Bass);

            if (gainInfoLeft.MiddleSupported && gainInfoRight.MiddleSupported)
            {
                gainInfo.Item1.Middle = gainInfo.Item2.Middle = Math.Min(gainInfoLeft.Middle, gainInfoRight.Middle);
            }

            gainInfo.Item1.Treble = gainInfo.Item2.Treble = Math.Min(gainInfoLeft.Treble, gainInfoRight.Treble);

            if (gainInfoLeft.CutoffFrequencySelectorSupported && gainInfoRight.CutoffFrequencySelectorSupported)
            {
                // Left's selector wins unless it is at Freq1500Hz, in which case right's value is
                // used. The right result then copies whatever the left result holds, so both sides
                // end up with the same selector.
                if (gainInfoLeft.CutoffFrequencySelector == GainInfo.CutoffFrequencySelectorType.Freq1500Hz)
                {
                    gainInfo.Item1.CutoffFrequencySelector = gainInfoRight.CutoffFrequencySelector;
                }

                gainInfo.Item2.CutoffFrequencySelector = gainInfo.Item1.CutoffFrequencySelector;
            }

            if (gainInfoLeft.CrossoverFrequencySelectorsSupported && gainInfoRight.CrossoverFrequencySelectorsSupported)
            {
                // Same rule as the cutoff selector: left wins unless it sits at its Freq1000Hz
                // (low) or Freq3000Hz (high) value, in which case right's is taken.
                if (gainInfoLeft.CrossoverFrequencyLowSelector == GainInfo.CrossoverFrequencySelectorType.Freq1000Hz)
                {
                    gainInfo.Item1.CrossoverFrequencyLowSelector = gainInfoRight.CrossoverFrequencyLowSelector;
                }

                gainInfo.Item2.CrossoverFrequencyLowSelector = gainInfo.Item1.CrossoverFrequencyLowSelector;

                if (gainInfoLeft.CrossoverFrequencyHighSelector == GainInfo.CrossoverFrequencySelectorType.Freq3000Hz)
                {
                    gainInfo.Item1.CrossoverFrequencyHighSelector = gainInfoRight.CrossoverFrequencyHighSelector;
                }

                gainInfo.Item2.CrossoverFrequencyHighSelector = gainInfo.Item1.CrossoverFrequencyHighSelector;
            }

            if (gainInfoLeft.GainHandlesSupported && gainInfoRight.GainHandlesSupported)
            {
                // Only indices present on both sides are merged. A left handle equal to
                // GainHandle.Default() is replaced by right's, and the right result mirrors the
                // merged left. Handles beyond the shorter list keep the left values in both
                // results.
                for (int i = 0; i < Math.Min(gainInfoLeft.GainHandles.Count, gainInfoRight.GainHandles.Count); i++)
                {
                    if (gainInfoLeft.GainHandles[i] == GainHandle.Default())
                    {
                        gainInfo.Item1.SetGainHandle(i, gainInfoRight.GainHandles[i]);
                    }

                    gainInfo.Item2.SetGainHandle(i, gainInfo.Item1.GainHandles[i]);
                }
            }

            return gainInfo;
        }

        /// <summary>
        /// Unlike CheckGainInfoAlignment, this assigns the GainInfo properties directly and does
        /// not set OngoingGainInfoAlignment around the change.
        /// </summary>
        public void AlignGainInfo()
        {
            Logger.Trace("AlignGainInfo");

            if (IsGainInfoMisaligned())
            {
                var gainInfo = CreateAlignedGainInfo(hiLeft.GainInfo, hiRight.GainInfo);
                hiLeft.GainInfo = gainInfo.gainInfoLeft;
                hiRight.GainInfo = gainInfo.gainInfoRight;
            }
            else
            {
                Logger.Trace("Ignored (not misaligned)");
            }
        }

        /// <summary>
        /// None is ignored. With limitToOneSide, the melody plays only on the first connected
        /// instrument, which is left when both are connected.
        /// </summary>
        public void PlayMelody(HearingInstrumentMelody melody, bool limitToOneSide)
        {
            Logger.Trace("HearingSystem PlayMelody: {0} LimitToOneSide: {1}", melody, limitToOneSide);

            if (melody == HearingInstrumentMelody.None)
            {
                return;
            }

            foreach (var hearingInstrument in GetConnectedHearingInstruments())
            {
                hearingInstrument.Melody = melody;

                if (limitToOneSide)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false with no configuration. For a BiCros system, one paired instrument
        /// supporting the feature is enough; otherwise every paired instrument must support it.
        /// Each checker comes from the owner's factory, and the call blocks on the task's Result.
        /// </summary>
        internal bool IsSoundEnhancerSupported()
        {
            if (Configuration == HearingSystemConfiguration.None)
            {
                return false;
            }

            if (IsHiBiCros())
            {
                return GetPairedHearingInstruments().Any(hi =>
                {
                    var checker = OwnerHM.HearingInstrumentCheckerFactory.CreateInstance().Result;
                    checker.HearingInstrumentInfo = hi.Info;
                    return checker.IsSoundEnhancerSupported();
                });
            }

            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                var checker = OwnerHM.HearingInstrumentCheckerFactory.CreateInstance().Result;

                checker.HearingInstrumentInfo = hearingInstrument.Info;

                if (!checker.IsSoundEnhancerSupported())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True if any paired instrument lists BiCrosEnabled among its supported features. A null
        /// feature list on a paired instrument would throw here.
        /// </summary>
        private bool IsHiBiCros()
        {
            return GetPairedHearingInstruments()
                .Any(hi => ((HearingInstrument)hi).SupportedHIFeatures
                    .Contains(SupportedFeatures.BiCrosEnabled));
        }

        /// <summary>
        /// Requires a configuration and support on every paired instrument; with one side unused,
        /// only the used side is checked.
        /// </summary>
        internal bool IsTinnitusManagerSupported()
        {
            if (Configuration == HearingSystemConfiguration.None)
            {
                return false;
            }

            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                var checker = OwnerHM.HearingInstrumentCheckerFactory.CreateInstance().Result;

                checker.HearingInstrumentInfo = hearingInstrument.Info;

                if (!checker.IsTinnitusManagerSupported())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// BiCros systems take the BiCros comparison. Otherwise the result can be true only for a
        /// Binaural system whose left and right programs at programIndex differ for the feature.
        /// </summary>
        internal bool IsDefaultFeatureValuesForFeatureDifferentOrIsEqualForBiCros(ProgramIndex programIndex, string featureName)
        {
            if (IsHiBiCros())
            {
                return IsValuesEqualForBiCros(programIndex, featureName);
            }

            return Configuration == HearingSystemConfiguration.Binaural && IsValuesDifferentForBinaural(programIndex, featureName);
        }

        /// <summary>
        /// Compares the default values of one feature between the two sides' programs at the same
        /// index. It returns false if any of the four feature arrays is missing, if neither side
        /// knows the feature, or if any default or current value is disabled.
        /// </summary>
        private bool IsValuesDifferentForBinaural(ProgramIndex programNumber, string featureName)
        {
            var programL = hiLeft.GetProgramForIndex(programNumber) as Program;
            var programR = hiRight.GetProgramForIndex(programNumber) as Program;

            if (programL.DefaultStandardFeatures != null &&
                programR.DefaultStandardFeatures != null &&
                programL.StandardFeatures != null &&
                programR.StandardFeatures != null)
            {
                // The unified name is looked up under its base feature name; the unified value
                // names are derived from it further down.
                if (featureName == "Tsg.NaturalSound.Unified")
                {
                    featureName = "Tsg.NaturalSound";
                }

                var featureDescriptorL = programL.LookupFeatureDescriptor(featureName);
                var featureDescriptorR = programR.LookupFeatureDescriptor(featureName);

                if (featureDescriptorL == null && featureDescriptorR == null)
                {
                    return false;
                }

                // A sound enhancer feature present on only one side counts as different, whereas a
                // tinnitus manager feature present on only one side counts as not different.
                if (AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains(featureName) && (featureDescriptorL == null || featureDescriptorR == null))
                {
                    return true;
                }

                if (AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName) && (featureDescriptorL == null || featureDescriptorR == null))
                {
                    return false;
                }

                var defaultValueL = programL.DefaultStandardFeatures[featureDescriptorL.IndexInStandardFeatures];
                var defaultValueR = programR.DefaultStandardFeatures[featureDescriptorR.IndexInStandardFeatures];
                var currentValueL = programL.StandardFeatures[featureDescriptorL.IndexInStandardFeatures];
                var currentValueR = programR.StandardFeatures[featureDescriptorR.IndexInStandardFeatures];

                // Current values are checked here only for being disabled; the comparison that
                // follows uses the default values alone.
                if (defaultValueL != StandardFeatures.StandardFeatureDisabled && defaultValueR != StandardFeatures.StandardFeatureDisabled && currentValueL != StandardFeatures.StandardFeatureDisabled && currentValueR != StandardFeatures.StandardFeatureDisabled)
                {
                    // feature value name comparison
                    if (featureName == "Tsg.NaturalSound")
                    {
                        var featureLeftValueName = featureDescriptorL.GetNameForFeatureValueWithCommandId(defaultValueL);
                        var featureRightValueName = featureDescriptorR.GetNameForFeatureValueWithCommandId(defaultValueR);
                        var naturalSoundsFeatureLeftValueName = AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(featureLeftValueName);
                        var naturalSoundsFeatureRightValueName = AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(featureRightValueName);

                        if (naturalSoundsFeatureLeftValueName != naturalSoundsFeatureRightValueName)
                        {
                            return true;
                        }
                    }
                    // feature value Id comparison
                    else if (defaultValueL != defaultValueR)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsValuesEqualForBiCros(ProgramIndex programNumber, string featureName)
        {
            var programL = hiLeft.GetProgramForIndex(programNumber) as Program;
            var programR = hiRight.GetProgramForIndex(programNumber) as Program;

            if (programL.DefaultStandardFeatures != null &&
                programR.DefaultStandardFeatures != null &&
                programL.StandardFeatures != null &&
                programR.StandardFeatures != null)
            {
                if (featureName == "Tsg.NaturalSound.Unified")
                {
                    featureName = "Tsg.NaturalSound";
                }

                var featureDescriptorL = programL.LookupFeatureDescriptor(featureName);
                var featureDescriptorR = programR.LookupFeatureDescriptor(featureName);

                if (featureDescriptorL == null && featureDescriptorR == null)
                {
                    return false;
                }

                if (AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains(featureName) && (featureDescriptorL == null || featureDescriptorR == null))
                {
                    return false;
                }

                if (AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName) && (featureDescriptorL == null || featureDescriptorR == null))
                {
                    return false;
                }

                var defaultValueL = programL.DefaultStandardFeatures[featureDescriptorL.IndexInStandardFeatures];
                var defaultValueR = programR.DefaultStandardFeatures[featureDescriptorR.IndexInStandardFeatures];
                var currentValueL = programL.StandardFeatures[featureDescriptorL.IndexInStandardFeatures];
                var currentValueR = programR.StandardFeatures[featureDescriptorR.IndexInStandardFeatures];

                if (defaultValueL != StandardFeatures.StandardFeatureDisabled && defaultValueR != StandardFeatures.StandardFeatureDisabled && currentValueL != StandardFeatures.StandardFeatureDisabled && currentValueR != StandardFeatures.StandardFeatureDisabled)
                {
                    // feature value name comparison
                    if (featureName == "Tsg.NaturalSound")
                    {
                        var featureLeftValueName = featureDescriptorL.GetNameForFeatureValueWithCommandId(defaultValueL);
                        var featureRightValueName = featureDescriptorR.GetNameForFeatureValueWithCommandId(defaultValueR);
                        var naturalSoundsFeatureLeftValueName = AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(featureLeftValueName);
                        var naturalSoundsFeatureRightValueName = AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(featureRightValueName);

                        if (naturalSoundsFeatureLeftValueName != naturalSoundsFeatureRightValueName)
                        {
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // feature value Id comparison
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// This and the helpers below look only at fitted standard-features programs of paired
        /// instruments, through AnyStdFeaturesPrograms.
        /// </summary>
        public bool AnyEnabledFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms(p => p.AnyEnabledFeatures());
        }

        public bool AnyEnabledSoundEnhancerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms(p => p.AnyEnabledSoundEnhancerFeatures());
        }

        public bool AnyEnabledHighLevelSoundEnhancerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms(p => p.AnyEnabledHighLevelSoundEnhancerFeatures());
        }

        public bool AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms(p => p.AnyEnabledTinnitusManagerFeatures());
        }

        public bool AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms()
        {
            return AnyStdFeaturesPrograms(p => p.AnyEnabledHighLevelTinnitusManagerFeatures());
        }

        /// <summary>
        /// True when any such program has a descriptor for the name; the feature's current value is
        /// not inspected.
        /// </summary>
        public bool IsFeatureEnabledForAnyStdFeaturesPrograms(string featureName)
        {
            return AnyStdFeaturesPrograms(p => p.GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        /// <summary>
        /// Unused instruments are skipped, so a monaural system only needs the used side. A paired
        /// instrument with a null feature list counts as unsupported. With nothing paired, the
        /// result is true.
        /// </summary>
        public bool IsFeatureSupportedByBothInstruments(SupportedFeatures feature)
        {
            foreach (HearingInstrument hearingInstrument in HearingInstruments)
            {
                if (hearingInstrument.State != HearingInstrumentState.NotUsed &&
                    (hearingInstrument.SupportedHIFeatures == null || !hearingInstrument.SupportedHIFeatures.Contains(feature)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only paired instruments with a non-null feature list can make this true.
        /// </summary>
        public bool IsFeatureSupportedByAnyInstrument(SupportedFeatures feature)
        {
            foreach (HearingInstrument hearingInstrument in HearingInstruments)
            {
                if (hearingInstrument.State != HearingInstrumentState.NotUsed &&
                    hearingInstrument.SupportedHIFeatures != null &&
                    hearingInstrument.SupportedHIFeatures.Contains(feature))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A demo translator, when present and returning non-null, names each program from its
        /// unified environment id and accessory type. Otherwise names must contain an entry at each
        /// program's Index, or the indexer throws.
        /// </summary>
        private void ApplyProgramNames(IReadOnlyList<IProgram> programs, IList<string> names)
        {
            foreach (var program in programs)
            {
                program.Name = _demoModeConfiguration?.Translator?.Invoke((int)program.UnifiedEnvironmentId, program.AccessoryType) ?? names[(int)program.Index];
            }
        }

        /// <summary>
        /// Outside demo mode, this loads the settings JSON stored under the UUID locked to this
        /// side. Owner is set before SanityCheck, and a passing instrument starts as Paired. A
        /// failed check, a deserialization exception, no lock or no stored settings all fall back
        /// to a fresh instrument.
        /// </summary>
        private HearingInstrument CreateHearingInstrument(HearingInstrumentSide side, bool demoMode)
        {
            HearingInstrument hearingInstrument = null;

            if (!demoMode)
            {
                var uuidLockedInstrument = side == HearingInstrumentSide.Left ? _persistenceManager.LockInLeftInstrument() : _persistenceManager.LockInRightInstrument();

                if (!string.IsNullOrEmpty(uuidLockedInstrument))
                {
                    var storedHearingInstrumentSettings = _persistenceManager.InstrumentSettings(uuidLockedInstrument);

                    if (!string.IsNullOrEmpty(storedHearingInstrumentSettings))
                    {
                        try
                        {
                            hearingInstrument = JsonConvert.DeserializeObject<HearingInstrument>(storedHearingInstrumentSettings);

                            hearingInstrument.Owner = this;

                            if (hearingInstrument.SanityCheck())
                            {
                                hearingInstrument.State = HearingInstrumentState.Paired;
                            }
                            else
                            {
                                Logger.Trace("{0}: failed its sanity check !!!", side);
                                hearingInstrument = null;
                            }
                        }
                        catch (Exception exception)
                        {
                            hearingInstrument = null;
                            Logger.Error(exception, "Exception when deserializing hearing instrument");
                        }
                    }
                }
            }

            // Null outside demo mode or when no demo configuration was supplied; the demo binding
            // and demo program names apply only when it is set.
            var demoModeConfiguration = demoMode ? (_demoModeConfiguration?.Configuration) : null;

            if (hearingInstrument == null)
            {
                // In demo mode the persistence lookup is skipped, so demo instruments are always
                // created fresh here. The demo binding receives OwnerHM, which is still null when
                // the Singleton-based constructor is used.
                hearingInstrument = new HearingInstrument(side) { Owner = this };

                if (demoMode && demoModeConfiguration != null)
                {
                    var hiPlatformBindingDemo = new HIPlatformBindingDemo(OwnerHM);
                    hiPlatformBindingDemo.AttachDemoHearingInstrument(hearingInstrument, demoModeConfiguration, null);
                }
            }

            if (demoMode && demoModeConfiguration != null)
            {
                var programNames = demoModeConfiguration.DemoHearingInstrumentDescriptor.DemoProgramDescriptors.Select(p => p.Name).ToList();
                // Runs after the instrument exists so every program in AllPrograms gets a demo
                // name.
                ApplyProgramNames(hearingInstrument.AllPrograms, programNames);
            }

            return hearingInstrument;        
        }

        /// <summary>
        /// Persists the whole instrument JSON when a persisted property of the instrument or one of
        /// its programs changes. The property is resolved on the sender's runtime type, but it is
        /// the instrument that is serialized.
        /// </summary>
        private void HandlePropertyChanged(IHearingInstrument hearingInstrument, object sender, PropertyChangedEventArgs e)
        {
            if (_demoMode)
            {
                // Do not persist demo mode settings
                return;
            }

            if (_ignoredPropertiesCache.Contains(sender.GetType()?.ToString() + e.PropertyName))
            {
                return;
            }

            var info = sender.GetType()?.GetRuntimeProperty(e.PropertyName);

            // if the property is unknown or has a JSonIgnoreAttribute don't persist the hearing instrument
            // we do this for properties that get its values from the Hi chip
            // otherwise we will have unwanted recursions
            if (info == null ||
                (e.PropertyName != nameof(HearingInstrument.IsBatchUpdating) &&
                info.GetCustomAttribute(typeof(JsonIgnoreAttribute)) != null))
            {
                _ignoredPropertiesCache.Add(sender.GetType()?.ToString() + e.PropertyName);
                return;
            }

            // While a batch is running, individual changes are not written; the end-of-batch
            // change covers them.
            if (hearingInstrument.IsBatchUpdating)
            {
                return;
            }

            Logger.Trace("Persisting {0}", hearingInstrument.UUID);
            _persistenceManager.InstrumentSettings(hearingInstrument.UUID, JsonConvert.SerializeObject(hearingInstrument));
        }

        /// <summary>
        /// Only logs warnings and changes no state. It is skipped without an owner or in demo mode,
        /// and the id and program-count checks need a Binaural configuration.
        /// </summary>
        private void CheckHearingSystemConfiguration()
        {
            if (OwnerHM == null)
            {
                return;
            }

            if (_demoMode)
            {
                return;
            }

            if (GetPairedHearingInstruments().Any(hi => hi.LastFittedId == 0))
            {
                Logger.Warn("Suspicious Hearing System - Hearing instrument with last fitted id 0 found in current hearing system configuration");
            }

            if (Configuration != HearingSystemConfiguration.Binaural)
            {
                return;
            }

            if (hiLeft.LastFittedId != hiRight.LastFittedId)
            {
                Logger.Warn("Suspicious Hearing System - Hearing instruments with different last fitted ids found in current binaural hearing system configuration");
            }

            if (hiLeft.NbOfFittedManualPrograms != hiRight.NbOfFittedManualPrograms)
            {
                Logger.Warn("Suspicious Hearing System - Hearing instruments with different number of fitted programs found in current binaural hearing system configuration");
            }
        }

        /// <summary>
        /// Mirror image of AttachHearingInstruments; both must choose handlers by the same Side
        /// rule or stale subscriptions remain.
        /// </summary>
        private void DetachHearingInstruments(IEnumerable<IHearingInstrument> hearingInstruments)
        {
            if (hearingInstruments == null)
            {
                return;
            }

            foreach (var hearingInstrument in hearingInstruments.Cast<HearingInstrument>())
            {
                if (hearingInstrument != null)
                {
                    hearingInstrument.PropertyChanged -= HearingInstrumentPropertyChanged;
                    hearingInstrument.ProgramChangeCompleted -= OnProgramChangeCompleted;

                    foreach (var program in hearingInstrument.AllPrograms)
                    {
                        if (hearingInstrument.Side == HearingInstrumentSide.Left)
                        {
                            program.PropertyChanged -= ProgramPropertyChangedLeft;
                            program.DefaultFeatureValuesChanged -= ProgramFeatureValueChangedLeft;
                            program.CurrentFeatureValuesChanged -= ProgramFeatureValueChangedLeft;
                        }
                        else
                        {
                            program.PropertyChanged -= ProgramPropertyChangedRight;
                            program.DefaultFeatureValuesChanged -= ProgramFeatureValueChangedRight;
                            program.CurrentFeatureValuesChanged -= ProgramFeatureValueChangedRight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only programs present in AllPrograms at the time of the call are hooked. Each program
        /// gets the handler for its instrument's side so that events know which instrument to
        /// persist.
        /// </summary>
        private void AttachHearingInstruments(IEnumerable<IHearingInstrument> hearingInstruments)
        {
            var operationName = "HearingSystem.AttachHearingInstruments";
            _tracer?.Log("ProgramChange", $"{operationName} start");
            _tracer?.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            _tracer?.Log("ProgramChangeHearingInstrument2", $"{operationName} start");

            foreach (var hearingInstrument in hearingInstruments.Cast<HearingInstrument>())
            {
                hearingInstrument.PropertyChanged += HearingInstrumentPropertyChanged;
                hearingInstrument.ProgramChangeCompleted += OnProgramChangeCompleted;

                foreach (var program in hearingInstrument.AllPrograms)
                {
                    if (hearingInstrument.Side == HearingInstrumentSide.Left)
                    {
                        program.PropertyChanged += ProgramPropertyChangedLeft;
                        program.DefaultFeatureValuesChanged += ProgramFeatureValueChangedLeft;
                        program.CurrentFeatureValuesChanged += ProgramFeatureValueChangedLeft;
                    }
                    else
                    {
                        program.PropertyChanged += ProgramPropertyChangedRight;
                        program.DefaultFeatureValuesChanged += ProgramFeatureValueChangedRight;
                        program.CurrentFeatureValuesChanged += ProgramFeatureValueChangedRight;
                    }
                }
            }
            _tracer?.Log("ProgramChange", $"{operationName} end");
            _tracer?.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            _tracer?.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
        }

        /// <summary>
        /// Most logic runs only for State changes; every change, State or not, finally goes through
        /// HandlePropertyChanged for persistence.
        /// </summary>
        private void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hearingInstrument = (HearingInstrument)sender;

            if (e.PropertyName == nameof(HearingInstrument.State))
            {
                if (hearingInstrument.State == HearingInstrumentState.Connected)
                    _lastConnectedSide = hearingInstrument.Side;

                // In demo mode the configuration is announced on every state change, without the
                // fully connected check used below.
                if (_demoMode)
                {
                    var newHearingSystemConfiguration = Configuration;

                    if (_oldHearingSystemConfiguration != newHearingSystemConfiguration)
                    {
                        _oldHearingSystemConfiguration = newHearingSystemConfiguration;
                        HearingSystemConfigurationChanged?.Invoke(newHearingSystemConfiguration);
                    }
                }

                var uuidLockInInstrument = hearingInstrument.Side == HearingInstrumentSide.Left ? _persistenceManager.LockInLeftInstrument() : _persistenceManager.LockInRightInstrument();

                // evaluate connecting/connected state
                if (!_demoMode)
                {
                    // An instrument connecting with a UUID other than the one locked to its side
                    // starts a new system. A Paired instrument on the other side is reset, and
                    // None is announced if something else was announced before.
                    if (hearingInstrument.State == HearingInstrumentState.Connecting && (hearingInstrument.UUID != uuidLockInInstrument))
                    {
                        var other = hearingInstrument.Side == HearingInstrumentSide.Left ? hiRight : hiLeft;

                        if (other.State == HearingInstrumentState.Paired)
                        {
                            other.Reset();    
                        }

                        if(_oldHearingSystemConfiguration != HearingSystemConfiguration.None)
                        {
                            _oldHearingSystemConfiguration = HearingSystemConfiguration.None;
                            HearingSystemConfigurationChanged?.Invoke(HearingSystemConfiguration.None);
                        }
                    }

                    if (hearingInstrument.State == HearingInstrumentState.Connected)
                    {
                        // If the connecting instrument's Info.OtherId is non-empty, exactly two
                        // instruments must be Connected and neither may have an empty OtherId;
                        // otherwise exactly one must be Connected. For example, left connecting
                        // first with right still Connecting gives count 1, so nothing is announced
                        // yet.
                        bool fullyConnected = true;
                        var connectedInstruments = GetConnectedHearingInstruments();
                        if (hearingInstrument.Info.OtherId != "")
                        {
                            fullyConnected &= connectedInstruments.Count == 2 && !connectedInstruments.Any(hi => hi.Info.OtherId == "");
                        }
                        else
                        {
                            fullyConnected &= connectedInstruments.Count == 1;
                        }

                        if (fullyConnected)
                        {
                            var configuration = Configuration;

                            // A new configuration is announced and clears FittingChanged on
                            // connected instruments without raising HearingSystemFittingChanged.
                            // An unchanged configuration clears any set flags and raises that
                            // event once.
                            if (_oldHearingSystemConfiguration != configuration)
                            {
                                _oldHearingSystemConfiguration = configuration;

                                HearingSystemConfigurationChanged?.Invoke(configuration);

                                // New configuration
                                // Clear all fittings changed flags
                                foreach (var hi in GetConnectedHearingInstruments().Cast<HearingInstrument>())
                                {
                                    hi.FittingChanged = false;
                                }
                            }
                            else
                            {
                                var changedFlag = false;
                                foreach (var hi in GetConnectedHearingInstruments().Cast<HearingInstrument>())
                                {
                                    if (hi.FittingChanged)
                                    {
                                        changedFlag = true;
                                        hi.FittingChanged = false;
                                    }
                                }

                                if (changedFlag && HearingSystemFittingChanged != null)
                                    HearingSystemFittingChanged();
                            }
                        }

                        if (fullyConnected)
                        {
                            CheckHearingSystemConfiguration();
                        }

                        // Hi-pace has interference for any FitAssist changes done when the HI chip is the primary
                        // FitAssist platform. So by doing ReapplyStandardFeatures here, we ask HI chip on what was last 
                        // set so that we don't overwrite FitAssist changes done by other operators/applications in the 
                        // HIPace.

                        if (hearingInstrument.Info.IsP5)
                            (hearingInstrument.GetSelectedProgram() as Program).ReapplyStandardFeatures();
                    }
                }
            }

            HandlePropertyChanged(hearingInstrument, sender, e);
        }

        /// <summary>
        /// After a fixed 2000 ms delay, alignment runs only if neither side is in a program change
        /// or batch update; otherwise it is skipped, with no retry here. The trace channels are
        /// finished either way.
        /// </summary>
        private async void OnProgramChangeCompleted(IHearingInstrument instrument, ProgramIndex oldProgramIndex, ProgramIndex newProgramIndex)
        {
            var operationName = "HearingSystem.OnProgramChangeCompleted";
            _tracer.Log("ProgramChange", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");

            await Task.Delay(2000);

            if (!hiLeft.OngoingProgramChange &&
                !hiRight.OngoingProgramChange &&
                !hiLeft.IsBatchUpdating &&
                !hiRight.IsBatchUpdating)
            {
                CheckGainInfoAlignment();
                CheckStandardFeaturesAlignment();

                // see comment for same code in HearingInstrumentPropertyChanged method.
                var hiCount = 1;
                // Trace channel numbers follow the connected order, left first, so a monaural
                // right system logs on channel 1.
                foreach (var hearingInstrument in GetConnectedHearingInstruments())
                {
                    if (hearingInstrument.Info.IsP5)
                        (hearingInstrument.GetSelectedProgram() as Program).ReapplyStandardFeatures();

                    _tracer.Log($"ProgramChangeHearingInstrument{hiCount}",
                        $"HearingSystem.OnProgramChangeCompleted hearingInstrument.UUID={hearingInstrument.UUID}");
                    hiCount++;
                }
            }
            _tracer.Log("ProgramChange", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
            _tracer.Finish("ProgramChange");
            _tracer.Finish("ProgramChangeHearingInstrument1");
            _tracer.Finish("ProgramChangeHearingInstrument2");
        }

        /// <summary>
        /// Handles IsAutoDAIManualProgram changes outside demo mode for a Connecting or Connected
        /// instrument. Setting the other side's program raises this handler again for that side,
        /// and aligningIsAutoDAIManualProgram stops that nested call from aligning back.
        /// </summary>
        private void ProgramPropertyChanged(HearingInstrument hearingInstrument, object sender, PropertyChangedEventArgs e)
        {
            var program = sender as Program;

            if (e.PropertyName == PropertyUtility.GetPropertyName(() => program.IsAutoDAIManualProgram) && !_demoMode)
            {
                // FittingChanged flag needs to be cogitated for the current program of each instrument.
                // The first flag conditions the handling since inherits an evaluation done on each if.
                // The next lines of code eventually deal with the alignment of the other instrument.
                // Declaring FittingChanged of both instruments connected means we have both instruments in the system.
                // This is when the assurance can be made to align both instruments.

                if (hearingInstrument.State == HearingInstrumentState.Connecting ||
                    hearingInstrument.State == HearingInstrumentState.Connected)
                {
                    if (hearingInstrument.FittingChanged && program.IsAutoDAIManualProgram && !aligningIsAutoDAIManualProgram)
                    {
                        var other = hearingInstrument.Side == HearingInstrumentSide.Left ? hiRight : hiLeft;

                        if (other.State != HearingInstrumentState.NotUsed)
                        {
                            // The program at the same index on the other instrument is the one
                            // mirrored, so both sides need a program at program.Index.
                            var otherProgram = other.AllPrograms[(int)program.Index] as Program;

                            // Alignment to the other side happens only for a fitted program whose
                            // UnifiedEnvironmentId is the DAI one (9); any other program still clears this
                            // side's FittingChanged below.
                            if (program.IsFitted && program.UnifiedEnvironmentId == HearingGlobals.DAIUnifiedEnvironmentId)
                            {
                                // Make sure we do not reenter this if-section.
                                aligningIsAutoDAIManualProgram = true;

                                if (!otherProgram.IsAutoDAIManualProgram)
                                {
                                    // By setting IsAutoDAIManualProgram we also complete the alignment of FittingChanged, see below.
                                    otherProgram.IsAutoDAIManualProgram = true;

                                    if (hearingInstrument.State == HearingInstrumentState.Connected)
                                    {
                                        other.FittingChanged = false;
                                    }
                                }

                                aligningIsAutoDAIManualProgram = false;
                            }
                        }

                        // For example, a Connected left instrument whose fitted DAI program turns
                        // auto-DAI sets the right program, clears right's FittingChanged, then
                        // clears left's and raises HearingSystemFittingChanged once. A Connecting
                        // instrument keeps its flag for the later Connected handling.
                        if (hearingInstrument.State == HearingInstrumentState.Connected)
                        {
                            hearingInstrument.FittingChanged = false;
                            HearingSystemFittingChanged?.Invoke();
                        }
                    }
                }
            }

            HandlePropertyChanged(hearingInstrument, sender, e);
        }

        private void ProgramPropertyChangedLeft(object sender, PropertyChangedEventArgs e)
        {
            ProgramPropertyChanged(hiLeft, sender, e);
        }

        private void ProgramPropertyChangedRight(object sender, PropertyChangedEventArgs e)
        {
            ProgramPropertyChanged(hiRight, sender, e);
        }

        /// <summary>
        /// Persists the whole instrument JSON on each default or current feature value change. This
        /// path does not consult _demoMode or IsBatchUpdating.
        /// </summary>
        private void ProgramFeatureValueChanged(IHearingInstrument hearingInstrument)
        {
            ModelPersistenceSettingsExtension.InstrumentSettings(_persistenceManager, hearingInstrument.UUID, JsonConvert.SerializeObject(hearingInstrument));
        }

        private void ProgramFeatureValueChangedLeft()
        {
            ProgramFeatureValueChanged(hiLeft);
        }

        private void ProgramFeatureValueChangedRight()
        {
            ProgramFeatureValueChanged(hiRight);
        }

        /// <summary>
        /// Works only for a non-OTC, non-demo, Binaural, fully connected system with both sides on
        /// the same program. The default is built from the left instrument's Info.
        /// </summary>
        private void CheckGainInfoAlignment()
        {
            Logger.Trace("CheckGainInfoAlignment");

            if (AnyInstrumentsOTC()) return;

            if (!_demoMode && Configuration == HearingSystemConfiguration.Binaural && HearingSystemFullyConnected() &&
                hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex)
            {
                var infoLeft = hiLeft.GainInfo;
                var infoRight = hiRight.GainInfo;
                var infoDefault = GainInfo.Default(hiLeft.Info);

                // If exactly one side still has default gains, it copies the customized side. If
                // both are customized and differ, both get the min-merged result from
                // CreateAlignedGainInfo. If both are default, nothing changes.
                if (infoLeft == infoDefault && infoRight != infoDefault)
                {
                    Logger.Info("Align gain info settings of left hi with gain info settings of right hi");

                    // OngoingGainInfoAlignment brackets each SetGainInfo call (with false as its
                    // second argument) so the instrument can tell an alignment write from a user
                    // change.
                    hiLeft.OngoingGainInfoAlignment = true;
                    hiLeft.SetGainInfo(infoRight, false);
                    hiLeft.OngoingGainInfoAlignment = false;
                }
                else if (infoLeft != infoDefault && infoRight == infoDefault)
                {
                    Logger.Info("Align gain info settings of right hi with gain info settings of left hi");

                    hiRight.OngoingGainInfoAlignment = true;
                    hiRight.SetGainInfo(infoLeft, false);
                    hiRight.OngoingGainInfoAlignment = false;
                }
                else if (infoLeft != infoDefault && infoRight != infoDefault)
                {
                    if (IsGainInfoMisaligned())
                    {
                        Logger.Info("Align gain info settings of left hi and right hi");

                        var gainInfo = CreateAlignedGainInfo(infoLeft, infoRight);

                        hiLeft.OngoingGainInfoAlignment = true;
                        hiLeft.SetGainInfo(gainInfo.gainInfoLeft, false);
                        hiLeft.OngoingGainInfoAlignment = false;

                        hiRight.OngoingGainInfoAlignment = true;
                        hiRight.SetGainInfo(gainInfo.gainInfoRight, false);
                        hiRight.OngoingGainInfoAlignment = false;
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the low-level sound enhancer, OTC and high-level tinnitus manager names in
        /// that order. Duplicates across the lists are kept, so such a name would be aligned twice.
        /// </summary>
        private static List<string> CreateFeatureNamesAll()
        {
            var featureNames = new List<string>();
            foreach (var name in AdvancedFeaturesGlobals.FeatureNamesLowLevelSoundEnhancer)
            {
                featureNames.Add(name);
            }
            foreach (var name in AdvancedFeaturesGlobals.FeatureNamesOTC)
            {
                featureNames.Add(name);
            }
            foreach (var name in AdvancedFeaturesGlobals.FeatureNamesHighLevelTinnitusManager)
            {
                featureNames.Add(name);
            }
            return featureNames;
        }

        /// <summary>
        /// Public entry that runs both checks in the same order as OnProgramChangeCompleted, gains
        /// first, without its delay or busy checks.
        /// </summary>
        public void CheckAlignment()
        {
            CheckGainInfoAlignment();
            CheckStandardFeaturesAlignment();
        }

        /// <summary>
        /// Skipped in demo mode, for anything but a Binaural system, or when either side is on the
        /// Palpatine4 platform. It also needs both sides fully connected, on the same program, not
        /// batch updating, and with at least one enabled feature.
        /// </summary>
        private void CheckStandardFeaturesAlignment()
        {
            Logger.Trace("CheckStandardFeaturesAlignment");

            if (!_demoMode && Configuration == HearingSystemConfiguration.Binaural)
            {
                if (hiLeft.Info.ProductInfo.Platform == ProductInformationPlatform.Palpatine4 ||
                    hiRight.Info.ProductInfo.Platform == ProductInformationPlatform.Palpatine4) return;
                
                if (HearingSystemFullyConnected() && hiLeft.SelectedProgramIndex == hiRight.SelectedProgramIndex && !hiLeft.IsBatchUpdating && !hiRight.IsBatchUpdating)
                {
                    var activeProgramL = hiLeft.SelectedProgram as Program;
                    var activeProgramR = hiRight.SelectedProgram as Program;

                    if (activeProgramL.AnyEnabledFeatures() || activeProgramR.AnyEnabledFeatures())
                    {
                        var infoL = activeProgramL.StandardFeatures;
                        var infoR = activeProgramR.StandardFeatures;
                        var infoDefaultL = activeProgramL.DefaultStandardFeatures;
                        var infoDefaultR = activeProgramR.DefaultStandardFeatures;
                        // The all-default vector is sized from the left program's feature count.
                        // Alignment proceeds only if both programs have non-trivial defaults.
                        var infoAllDefault = StandardFeatures.Default(infoL.NbOfStandardFeatures);

                        if (infoDefaultL != infoAllDefault && infoDefaultR != infoAllDefault)
                        {
                            // If one side still equals its own defaults and the other does not,
                            // the changed side's current values are copied. Copying by value name
                            // means the two sides may use different command ids, and only features
                            // both programs know are touched.
                            if (infoL == infoDefaultL && infoR != infoDefaultR)
                            {
                                Logger.Info("Align standard features settings of left hi with standard features settings of right hi");

                                foreach (string name in CreateFeatureNamesAll())
                                {
                                    if (activeProgramL.GetFeatureDescriptorForFeatureWithName(name) != null &&
                                        activeProgramR.GetFeatureDescriptorForFeatureWithName(name) != null)
                                    {
                                        string nameAligned = activeProgramR.GetCurrentFeatureValueNameForFeatureWithName(name);
                                        activeProgramL.OngoingStandardFeaturesAlignment = true;
                                        activeProgramL.SetCurrentFeatureValueForFeatureWithName(name, nameAligned, false);
                                        activeProgramL.OngoingStandardFeaturesAlignment = false;
                                    }
                                }
                            }
                            else if (infoL != infoDefaultL && infoR == infoDefaultR)
                            {
                                Logger.Info("Align standard features settings of right hi with standard features settings of left hi");

                                foreach (string name in CreateFeatureNamesAll())
                                {
                                    if (activeProgramL.GetFeatureDescriptorForFeatureWithName(name) != null &&
                                        activeProgramR.GetFeatureDescriptorForFeatureWithName(name) != null)
                                    {
                                        string nameAligned = activeProgramL.GetCurrentFeatureValueNameForFeatureWithName(name);
                                        activeProgramR.OngoingStandardFeaturesAlignment = true;
                                        activeProgramR.SetCurrentFeatureValueForFeatureWithName(name, nameAligned, false);
                                        activeProgramR.OngoingStandardFeaturesAlignment = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits paired instruments left first and their fitted standard-features programs,
        /// returning at the first match. With nothing paired, the result is false.
        /// </summary>
        private bool AnyStdFeaturesPrograms(Func<Program, bool> predicate)
        {
            foreach (var hearingInstrument in GetPairedHearingInstruments())
            {
                foreach (Program program in hearingInstrument.StdFeaturesPrograms)
                {
                    if (program.IsFitted)
                    {
                        if (predicate(program))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only in demo mode; outside it the fitting event comes from the connection and program
        /// handlers.
        /// </summary>
        public void RaiseFittingChangedEvent()
        {
            if (_demoMode && HearingSystemFittingChanged != null)
            {
                HearingSystemFittingChanged();
            }
        }

        /// <summary>
        /// A null argument keeps the current instrument. Detaching before the swap stops the old
        /// instruments from calling back into this system; reattaching wires the new ones.
        /// </summary>
        internal void UnitTest_SetHearingInstruments(HearingInstrument left, HearingInstrument right)
        {
            DetachHearingInstruments(HearingInstruments);

            hiLeft = left ?? hiLeft;
            hiRight = right ?? hiRight;

            AttachHearingInstruments(HearingInstruments);
        }

        /// <summary>
        /// Runs PersistGains on each connected instrument concurrently; unconnected sides are
        /// skipped.
        /// </summary>
        public Task PersistGains() =>
            Task.WhenAll(GetConnectedHearingInstruments().Select(e => e.PersistGains()));

        /// <summary>
        /// Same as PersistGains, for features.
        /// </summary>
        public Task PersistFeatures() =>
            Task.WhenAll(GetConnectedHearingInstruments().Select(e => e.PersistFeatures()));
    }
}
