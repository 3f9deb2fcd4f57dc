/*
 * Models one program slot of a hearing instrument, identified by side and ProgramIndex. It holds
 * the program's fitted name, native and derived environment ids, category, accessory,
 * availability, last-known volumes and gain, and two StandardFeatures arrays: the fitted defaults
 * and the current values. Setting the defaults rebuilds a list of FeatureDescriptors from a
 * feature-database query for the owner's platform and the unified environment id, and adds
 * synthetic Speech.Focus and Tsg.NaturalSound.Unified descriptors. Advanced-feature reads filter
 * that list by configuration, support, TSG state and binaural rules, cache the results, and for
 * some features consult the same-index program on the opposite instrument. Writes funnel through
 * SetStandardFeaturesCommandId, which replaces the current array and raises
 * CurrentFeatureValuesChanged.
 */
using Newtonsoft.Json;
using BLE;
using Common;
using Common.Logging;
using BLE.HI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// Property setters log through the shared static logger and raise change notifications through
    /// NotifyPropertyChangedBase. OwnerHI must be assigned before derived values, feature
    /// descriptors and advanced-feature lookups can work. Without an owner, UnifiedEnvironmentId
    /// skips brand translation, HasDevice and DeviceType skip instrument checks, and
    /// InitialiseFeatureDescriptors leaves the descriptor list empty.
    /// </summary>
    public class Program : NotifyPropertyChangedBase, IProgram, IAdvancedFeatures
    {
        //*************************************************************************
        // Defaults and fields
        //*************************************************************************
        private const uint DefaultEnvironmentId = 0U;
        private const ProgramInputMode DefaultInputMode = ProgramInputMode.NoInputMode;
        private const ProgramCategory DefaultCategory = ProgramCategory.NoDevice;
        private const ProgramAccessoryType DefaultAccessoryType = ProgramAccessoryType.NoAccessory;
        private const bool DefaultTSGEnabled = false;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<Program>();

        /// <summary>
        /// Environment id exactly as reported by the instrument. UnifiedEnvironmentId translates it
        /// on each read, so only this raw value is stored and serialised.
        /// </summary>
        private uint nativeEnvironmentId;
        private ProgramInputMode inputMode;
        private ProgramAccessoryType accessoryType;
        private bool isAutoDAIManualProgram;
        private bool isFitted;
        private bool isAvailable;
        /// <summary>
        /// Null until a value is assigned. While it is null, the LastKnownGainInfo getter
        /// synthesises a default from the owner's Info instead.
        /// </summary>
        private GainInfo lastKnownGainInfo;
        /// <summary>
        /// Fitted default feature command ids, one byte per standard-feature slot. Null means no
        /// defaults are known; in that case the descriptor list is cleared and default-value
        /// lookups return null or -1.
        /// </summary>
        private StandardFeatures defaultStandardFeatures;
        /// <summary>
        /// Internal flags that Reset clears. OngoingStandardFeaturesReapply is true only while
        /// ReapplyStandardFeatures reassigns StandardFeatures. Handlers of
        /// CurrentFeatureValuesChanged run synchronously inside that assignment, so they see the
        /// flag set.
        /// </summary>
        internal bool OngoingStandardFeaturesAlignment;
        internal bool OngoingStandardFeaturesReapply;
        /// <summary>
        /// Current feature command ids, laid out in the same slots as defaultStandardFeatures.
        /// Feature descriptors locate their byte through IndexInStandardFeatures.
        /// </summary>
        private StandardFeatures standardFeatures;
        private bool tsgEnabled;
        /// <summary>
        /// Memoises results of GetFeatureDescriptorForFeatureWithName by feature name. It is
        /// cleared when default features change, on Reset, and by the opposite side's program when
        /// that program's defaults change.
        /// </summary>
        private AdvancedFeaturesCache advancedFeaturesCache = new AdvancedFeaturesCache();
        private string name = "";
        private ProgramCategory category = DefaultCategory;
        /// <summary>
        /// Both volumes start as Volume.Undefined() and return there on ResetLastKnownVolumes. In
        /// demo mode the getters substitute the owner's default volume while the stored value is
        /// still undefined.
        /// </summary>
        private Volume lastKnownMicrophoneVolume = Volume.Undefined();
        private Volume lastKnownDeviceVolume = Volume.Undefined();
        /// <summary>
        /// Attenuation to report while the matching volume is muted. The volume getters swap it
        /// into CurrentVolume so that callers see the level that would be restored on unmute.
        /// </summary>
        private byte lastKnownUnmutedMicrophoneAttenuation = HearingGlobals.DefaultAttenuation;
        private byte lastKnownUnmutedDeviceAttenuation = HearingGlobals.DefaultAttenuation;
        /// <summary>
        /// Filled by InitialiseFeatureDescriptors and AddFeatureDescriptor. SetFeatureDescriptors
        /// replaces it wholesale. Lookups scan it in insertion order, and the first entry whose
        /// name matches wins.
        /// </summary>
        private List<FeatureDescriptor> featureDescriptors = new List<FeatureDescriptor>();

        /// <summary>
        /// Raised after the default or current StandardFeatures change, together with the owner's
        /// RaiseDerivedPropertyChanged notification of the same name.
        /// </summary>
        public event DefaultFeatureValuesChanged DefaultFeatureValuesChanged;
        public event CurrentFeatureValuesChanged CurrentFeatureValuesChanged;

        //*************************************************************************
        // Properties
        //*************************************************************************
        [JsonIgnore]
        internal HearingInstrument OwnerHI { get; set; }

        /// <summary>
        /// Private, but marked JsonProperty so that it survives serialisation. It is used in log
        /// lines and to pick the opposite instrument: Right looks at HILeft and Left looks at
        /// HIRight.
        /// </summary>
        [JsonProperty]
        private HearingInstrumentSide Side { get; set; }

        [JsonProperty]
        public ProgramIndex Index { get; private set; }

        /// <summary>
        /// Serialised under the short name NativeEnvId. The setter also notifies
        /// UnifiedEnvironmentId because that value is derived from this one.
        /// </summary>
        [JsonProperty("NativeEnvId")]
        public uint NativeEnvironmentId
        {
            get
            {
                return nativeEnvironmentId;
            }
            internal set
            {
                // Unlike InputMode, this setter logs and notifies even when the value does not
                // change.
                logger.Trace("{0}, {1}:SetNativeEnvironmentId: {2}", new object[3] { Side, Index, value });
                nativeEnvironmentId = value;
                RaisePropertyChanged(() => NativeEnvironmentId);
                RaisePropertyChanged(() => UnifiedEnvironmentId);
            }
        }

        /// <summary>
        /// Maps the program to a unified environment id. Manual presets P1 to P4 translate the
        /// native id; the other presets get fixed values. Worked examples: a Streamer preset with
        /// SASType1 gives 111, and with SpouseMicType1 gives 110. AutoPhone gives 100. Index IPhone
        /// gives 120, and any other remaining index gives 121.
        /// </summary>
        [JsonIgnore]
        public uint UnifiedEnvironmentId
        {
            get
            {
                // The range test runs on the PresetIndex produced by HearingGlobals, not on
                // ProgramIndex directly. It relies on P1 to P4 being contiguous in PresetIndex.
                PresetIndex presetIndex = HearingGlobals.PresetIndexFromProgramIndex(Index);
                if (presetIndex >= PresetIndex.P1 && presetIndex <= PresetIndex.P4)
                {
                    // A native id of 0 becomes 1 on every instrument generation, before any brand
                    // table is consulted.
                    if (nativeEnvironmentId == 0U)
                        return 1U;
                    // Only instruments that are neither P6 nor at least Dooku report native ids
                    // that need translating, and the brand selects the table. For example, native
                    // 1024 on such a CyveZo-table instrument returns 9. With no owner, or on newer
                    // instruments, the native id is returned unchanged.
                    if (OwnerHI != null && !OwnerHI.Info.IsP6 && !OwnerHI.Info.IsAtLeastDooku)
                    {
                        if (OwnerHI.Info.ProductInfo.Brand == ProductInformationBrand.Obrirex)
                            return ConvertManualProgramEnvironmentIdFromP4P5ObrirexToUnified(nativeEnvironmentId);
                        return ConvertManualProgramEnvironmentIdFromP4P5CyveZoToUnified(nativeEnvironmentId);
                    }
                    return nativeEnvironmentId;
                }
                if (presetIndex == PresetIndex.AutoPhone)
                    return 100U;
                if (presetIndex == PresetIndex.Streamer)
                {
                    // Every accessory other than the four spouse-mic types, including NoAccessory
                    // and the SAS types, gives 111.
                    if (AccessoryType != ProgramAccessoryType.SpouseMicType1 && AccessoryType != ProgramAccessoryType.SpouseMicType2 &&
                        AccessoryType != ProgramAccessoryType.SpouseMicProType2 && AccessoryType != ProgramAccessoryType.SpouseMicMicroType2)
                        return 111U;
                    return 110U;
                }
                // Reached for every preset that is not manual, AutoPhone or Streamer. Only a
                // ProgramIndex of exactly IPhone gives 120.
                if (Index != ProgramIndex.IPhone)
                    return 121U;
                return 120U;
            }
        }

        /// <summary>
        /// The setter only stores and notifies; it does not rebuild feature descriptors.
        /// AddSpeechFocusFeatureDescriptor reads inputMode when the descriptors are built, so an
        /// input-mode change affects Speech.Focus only after the next InitialiseFeatureDescriptors.
        /// </summary>
        [JsonProperty]
        public ProgramInputMode InputMode
        {
            get
            {
                return inputMode;
            }
            internal set
            {
                if (inputMode != value)
                {
                    logger.Trace("{0}, {1}:SetInputMode: {2}", new object[3] { Side, Index, value });
                    inputMode = value;
                    RaisePropertyChanged(() => InputMode);
                }
            }
        }

        /// <summary>
        /// The untruncated name last passed to SetFittedName. Order 999 makes Json.NET write it
        /// after the other properties.
        /// </summary>
        [JsonProperty(Order = 999)]
        public string OriginalName { get; protected set; }

        [JsonProperty]
        public string Name
        {
            get
            {
                return name;
            }
            // User-facing rename. The value is truncated through SetFittedName, and the stored
            // name is pushed to the instrument fire-and-forget. The comparison uses the truncated
            // result, so a longer name that truncates to the current name triggers no write. With
            // no owner, nothing is written.
            set
            {
                logger.Trace("{0}, {1}:SetName: {2}", new object[3] { Side, Index, value });
                string previousName = name;
                SetFittedName(value);
                if (name != previousName)
                {
                    Task writeTask = OwnerHI?.WriteInstrumentName(Index, name);
                    writeTask?.FireAndForgetSafeAsync();
                }
            }
        }

        /// <summary>
        /// Stores a name without writing it back to the instrument. Name calls it, and it suits
        /// values that come from the instrument. The name must not be null, because the StringInfo
        /// constructor rejects null.
        /// </summary>
        internal void SetFittedName(string name)
        {
            string previousName = this.name;
            logger.Trace("{0}, {1}:SetNameFitted: {2}", new object[3] { Side, Index, name });
            OriginalName = name;
            // Length is counted in text elements rather than UTF-16 chars. A letter followed by a
            // combining accent, or a surrogate pair, counts as one, so truncation never splits a
            // character.
            if (new StringInfo(name).LengthInTextElements > HearingGlobals.MaxProgramNameLength)
            {
                StringBuilder builder = new StringBuilder();
                // ParseCombiningCharacters returns the start offset of each text element. Taking
                // the first MaxProgramNameLength offsets and appending each element rebuilds the
                // name cut on element boundaries.
                foreach (int textElementIndex in StringInfo.ParseCombiningCharacters(name).Take(HearingGlobals.MaxProgramNameLength))
                    builder.Append(StringInfo.GetNextTextElement(name, textElementIndex));
                this.name = builder.ToString();
            }
            else
                this.name = name;
            // OriginalName has already been updated unconditionally; Name is notified only when
            // the stored, truncated value actually changed.
            if (this.name != previousName)
                RaisePropertyChanged("Name");
        }

        [JsonProperty]
        public ProgramCategory Category
        {
            get
            {
                return category;
            }
            // HasDevice and DeviceType are both computed from Category, so their notifications are
            // raised here together with Category's own.
            internal set
            {
                if (category != value)
                {
                    logger.Trace("{0}, {1}:SetCategory: {2}", new object[3] { Side, Index, value });
                    category = value;
                    RaisePropertyChanged(() => Category);
                    RaisePropertyChanged(() => HasDevice);
                    RaisePropertyChanged(() => DeviceType);
                }
            }
        }

        [JsonProperty("AccType")]
        public ProgramAccessoryType AccessoryType
        {
            get
            {
                return accessoryType;
            }
            // DeviceType depends on the accessory only for streamer programs, but it is notified
            // on every accessory change.
            internal set
            {
                if (accessoryType != value)
                {
                    logger.Trace("{0}, {1}:SetAccessoryType: {2}", new object[3] { Side, Index, value });
                    accessoryType = value;
                    RaisePropertyChanged(() => AccessoryType);
                    RaisePropertyChanged(() => DeviceType);
                }
            }
        }

        /// <summary>
        /// Reports whether the program routes an external input. Mix-in states override everything
        /// else. On Dooku-or-later instruments TSG counts as a device, and a DAI program is
        /// suppressed when the opposite side runs TSG on the same index.
        /// </summary>
        [JsonIgnore]
        public bool HasDevice
        {
            get
            {
                // Only MixIn and MixInOnly force false here. DeviceType instead tests for any
                // state other than NoMixIn.
                bool mixInActive = OwnerHI != null &&
                    (OwnerHI.MixInState == HIMixInState.MixIn || OwnerHI.MixInState == HIMixInState.MixInOnly);
                if (mixInActive)
                    return false;
                // This branch assumes OwnerHI.Owner and the opposite instrument exist. A
                // disconnected opposite side is ignored, so a lone instrument keeps its DAI
                // device.
                if (Category == ProgramCategory.DeviceAudioInput && !TSGEnabled && OwnerHI != null && OwnerHI.Info.IsAtLeastDooku)
                {
                    IHearingInstrument otherInstrument = Side == HearingInstrumentSide.Right ? OwnerHI.Owner.HILeft : OwnerHI.Owner.HIRight;
                    if (otherInstrument.State != HearingInstrumentState.Disconnected && otherInstrument.GetProgramForIndex(Index).TSGEnabled)
                        return false;
                }
                // Example: a NoDevice program on a Dooku-or-later instrument with TSGEnabled true
                // reports true. The same program on an older instrument reports false.
                if (Category == ProgramCategory.NoDevice)
                {
                    if (OwnerHI != null && OwnerHI.Info.IsAtLeastDooku)
                        return TSGEnabled;
                    return false;
                }
                // Telecoil, DAI and streamer categories that pass the checks above report a
                // device.
                return true;
            }
        }

        [JsonIgnore]
        public ProgramDeviceType DeviceType
        {
            get
            {
                // Unlike HasDevice, which counts TSG as a device, this returns NoDevice when TSG
                // is on for a Dooku-or-later instrument.
                if (OwnerHI != null && (OwnerHI.MixInState != HIMixInState.NoMixIn || OwnerHI.Info.IsAtLeastDooku && TSGEnabled))
                    return ProgramDeviceType.NoDevice;
                // Here the opposite side's TSG suppresses every category, not only DAI as in
                // HasDevice. A disconnected opposite instrument is skipped.
                if (OwnerHI != null && OwnerHI.Info.IsAtLeastDooku && !TSGEnabled)
                {
                    IHearingInstrument otherInstrument = Side == HearingInstrumentSide.Right ? OwnerHI.Owner.HILeft : OwnerHI.Owner.HIRight;
                    if (otherInstrument.State != HearingInstrumentState.Disconnected && otherInstrument.GetProgramForIndex(Index).TSGEnabled)
                        return ProgramDeviceType.NoDevice;
                }
                switch (Category)
                {
                    case ProgramCategory.NoDevice:
                        return ProgramDeviceType.NoDevice;
                    case ProgramCategory.DeviceTelecoil:
                        return ProgramDeviceType.Telecoil;
                    case ProgramCategory.DeviceAudioInput:
                        return ProgramDeviceType.DAI;
                    case ProgramCategory.DeviceStreamer:
                        // Streamer programs are split by accessory. Unlisted accessories,
                        // including NoAccessory, give NoDevice.
                        switch (AccessoryType)
                        {
                            case ProgramAccessoryType.SASType1:
                            case ProgramAccessoryType.SASType2:
                                return ProgramDeviceType.StreamerSAS;
                            case ProgramAccessoryType.SpouseMicType1:
                            case ProgramAccessoryType.SpouseMicType2:
                            case ProgramAccessoryType.SpouseMicProType2:
                            case ProgramAccessoryType.SpouseMicMicroType2:
                                return ProgramDeviceType.StreamerSpouseMic;
                            default:
                                return ProgramDeviceType.NoDevice;
                        }
                    default:
                        return ProgramDeviceType.NoDevice;
                }
            }
        }

        [JsonIgnore]
        public bool IsManualProgram
        {
            get
            {
                // Relies on P1 through P4 having contiguous numeric values in ProgramIndex.
                return Index >= ProgramIndex.P1 && Index <= ProgramIndex.P4;
            }
        }

        [JsonIgnore]
        public bool IsNonDaiManualProgram
        {
            get
            {
                // Excludes manual programs whose unified id is 9, the DAI id that IsAvailable's
                // setter also compares against.
                return IsManualProgram && UnifiedEnvironmentId != 9U;
            }
        }

        [JsonProperty("IsAutoDAI")]
        public bool IsAutoDAIManualProgram
        {
            get
            {
                return isAutoDAIManualProgram;
            }
            // Always stores, logs and notifies. When an owner exists, it may also flag the owner's
            // FittingChanged depending on the instrument's connection state.
            internal set
            {
                logger.Trace("{0}, {1}:IsAutoDAIManualProgram: {2}", new object[3] { Side, Index, value });
                isAutoDAIManualProgram = value;
                if (OwnerHI != null)
                {
                    if (isAutoDAIManualProgram && OwnerHI.State == HearingInstrumentState.Connecting || OwnerHI.State == HearingInstrumentState.Connected)
                        OwnerHI.FittingChanged = true;
                }
                RaisePropertyChanged(() => IsAutoDAIManualProgram);
            }
        }

        [JsonIgnore]
        public bool IsStreamingProgram
        {
            get
            {
                // Streaming programs are the contiguous ProgramIndex range from StreamerA to
                // StreamerC.
                return Index >= ProgramIndex.StreamerA && Index <= ProgramIndex.StreamerC;
            }
        }

        [JsonIgnore]
        public bool IsAutoProgram
        {
            get
            {
                // Only AutoPhone, IPhone and BTB count as auto programs; AutoPhone_BTB does not.
                return Index == ProgramIndex.AutoPhone || Index == ProgramIndex.IPhone || Index == ProgramIndex.BTB;
            }
        }

        [JsonProperty]
        public bool IsFitted
        {
            // P1, auto programs and streaming programs are computed, and every other index returns
            // the stored flag. Examples: StreamerB on a Dooku-or-later instrument is fitted;
            // IPhone there is not. Any of them on an older instrument, or with no owner, is
            // fitted. The setter's stored value matters only for the other indices.
            get
            {
                if (Index == ProgramIndex.P1)
                    return true;
                if (IsAutoProgram && Index != ProgramIndex.NotUsed && Index != ProgramIndex.NotUsedA && Index != ProgramIndex.NotUsedB &&
                    Index != ProgramIndex.NotUsedC && Index != ProgramIndex.NotUsedD && Index != ProgramIndex.AutoPhone_BTB || IsStreamingProgram)
                {
                    if (OwnerHI != null && OwnerHI.Info.IsAtLeastDooku)
                        return Index != ProgramIndex.IPhone && Index != ProgramIndex.BTB;
                    return true;
                }
                return isFitted;
            }
            internal set
            {
                logger.Trace("{0}, {1}:SetIsFitted: {2}", new object[3] { Side, Index, value });
                isFitted = value;
                RaisePropertyChanged(() => IsFitted);
            }
        }

        [JsonProperty("IsAvail")]
        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            // When the value is unchanged, only the notification is raised. A change stores, logs
            // and notifies, then, with an owner present, may convert this program into an auto-DAI
            // program.
            internal set
            {
                if (isAvailable != value)
                {
                    logger.Trace("{0}, {1}:SetIsAvailable: {2}", new object[3] { Side, Index, value });
                    isAvailable = value;
                    RaisePropertyChanged(() => IsAvailable);
                    if (OwnerHI != null)
                    {
                        // At least one manual program must be fitted, because Last throws on an
                        // empty sequence. The lookup runs on every change, even when the later
                        // condition cannot hold.
                        IProgram lastFittedProgram = OwnerHI.ManualPrograms.Where(program => program.IsFitted).ToList().Last();
                        // When the last fitted manual program (not P1), with the DAI environment id (9),
                        // becomes unavailable, it is marked as an auto-DAI program instead.
                        if (IsManualProgram && IsFitted && !isAvailable && Index != ProgramIndex.P1 && Index == lastFittedProgram.Index &&
                            UnifiedEnvironmentId == HearingGlobals.DAIUnifiedEnvironmentId && !isAutoDAIManualProgram)
                            IsAutoDAIManualProgram = true;
                    }
                }
                else
                    RaisePropertyChanged(() => IsAvailable);
            }
        }

        [JsonIgnore]
        public Volume LastKnownMicrophoneVolume
        {
            // In demo mode, an undefined stored volume is replaced by the owner's default. When
            // the stored volume is muted, it is returned with CurrentVolume set to the last
            // unmuted attenuation.
            get
            {
                if (OwnerHI != null && OwnerHI.DemoMode && lastKnownMicrophoneVolume.IsUndefined())
                    return OwnerHI.DefaultMicrophoneVolume;
                Volume volume = lastKnownMicrophoneVolume;
                if (lastKnownMicrophoneVolume.Muted)
                    volume.CurrentVolume = lastKnownUnmutedMicrophoneAttenuation;
                return volume;
            }
            // The setter raises no property notification, so bound views do not refresh on
            // assignment.
            set
            {
                logger.Trace("{0}, {1}:SetLastKnownMicrophoneVolume: {2}", new object[3] { Side, Index, value });
                lastKnownMicrophoneVolume = value;
            }
        }

        [JsonIgnore]
        public Volume LastKnownDeviceVolume
        {
            // Mirrors LastKnownMicrophoneVolume for the device input: the demo-mode default comes
            // from DefaultDeviceVolume, and the unmuted attenuation from
            // lastKnownUnmutedDeviceAttenuation.
            get
            {
                if (OwnerHI != null && OwnerHI.DemoMode && lastKnownDeviceVolume.IsUndefined())
                    return OwnerHI.DefaultDeviceVolume;
                Volume volume = lastKnownDeviceVolume;
                if (lastKnownDeviceVolume.Muted)
                    volume.CurrentVolume = lastKnownUnmutedDeviceAttenuation;
                return volume;
            }
            set
            {
                logger.Trace("{0}, {1}:SetLastKnownDeviceVolume: {2}", new object[3] { Side, Index, value });
                lastKnownDeviceVolume = value;
            }
        }

        /// <summary>
        /// Fed into LastKnownMicrophoneVolume while muted. Reset restores it to
        /// HearingGlobals.DefaultAttenuation.
        /// </summary>
        [JsonIgnore]
        internal byte LastKnownUnmutedMicrophoneAttenuation
        {
            get
            {
                return lastKnownUnmutedMicrophoneAttenuation;
            }
            set
            {
                logger.Trace("{0}, {1}:SetLastKnownUnmutedMicrophoneAttenuation: {2}", new object[3] { Side, Index, value });
                lastKnownUnmutedMicrophoneAttenuation = value;
            }
        }

        /// <summary>
        /// Device-side counterpart of the microphone attenuation. It is used by
        /// LastKnownDeviceVolume and reset to the same default.
        /// </summary>
        [JsonIgnore]
        internal byte LastKnownUnmutedDeviceAttenuation
        {
            get
            {
                return lastKnownUnmutedDeviceAttenuation;
            }
            set
            {
                logger.Trace("{0}, {1}:SetLastKnownUnmutedDeviceAttenuation: {2}", new object[3] { Side, Index, value });
                lastKnownUnmutedDeviceAttenuation = value;
            }
        }

        [JsonIgnore]
        public GainInfo LastKnownGainInfo
        {
            // Returns the stored value when set. With no owner it returns null. Otherwise, while
            // nothing is stored, it returns a default built from the owner's Info without caching
            // it.
            get
            {
                if (lastKnownGainInfo != null || OwnerHI == null)
                    return lastKnownGainInfo;
                return GainInfo.Default(OwnerHI.Info);
            }
            set
            {
                logger.Trace("{0}, {1}:SetLastKnownGainInfo: {2}", new object[3] { Side, Index, value });
                lastKnownGainInfo = value;
            }
        }

        /// <summary>
        /// Serialised as DefStdFea. The getter and the setter both go through Clone, so callers
        /// never hold the program's own instance. Assigning a value rebuilds the descriptors, and
        /// assigning null empties them. Both clear feature caches and raise
        /// DefaultFeatureValuesChanged.
        /// </summary>
        [JsonProperty("DefStdFea")]
        internal StandardFeatures DefaultStandardFeatures
        {
            get
            {
                return defaultStandardFeatures?.Clone();
            }
            set
            {
                logger.Trace("{0}, {1}:SetDefaultStandardFeatures: {2}", new object[3] { Side, Index, value });
                if (value != null)
                {
                    // The field must be assigned before InitialiseFeatureDescriptors, because that
                    // method reads defaultStandardFeatures to decide which descriptors to create.
                    defaultStandardFeatures = value.Clone();
                    InitialiseFeatureDescriptors();
                }
                else
                {
                    defaultStandardFeatures = null;
                    ResetFeatureDescriptorList();
                }
                // Cached descriptors depend on the defaults, so they are dropped here and
                // recomputed on the next lookup.
                advancedFeaturesCache.Clear();
                // The opposite program's cache is also cleared because its lookups read this
                // side's state, for example borrowed tinnitus descriptors and the binaural
                // difference checks. Both sides must exist for this step to run.
                if (OwnerHI != null && OwnerHI.Owner != null && OwnerHI.Owner.HILeft != null && OwnerHI.Owner.HIRight != null)
                {
                    HearingInstrument otherInstrument = OwnerHI.Owner.GetHearingInstrumentForSide(Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                    (otherInstrument.GetProgramForIndex(Index) as Program).advancedFeaturesCache.Clear();
                }
                DefaultFeatureValuesChanged?.Invoke();
                OwnerHI?.RaiseDerivedPropertyChanged("DefaultFeatureValuesChanged");
            }
        }

        /// <summary>
        /// Serialised as StdFea. The getter returns a Clone. The setter stores a Clone and raises
        /// CurrentFeatureValuesChanged only when the != comparison reports a difference. Updates
        /// follow a get, modify, assign pattern, as in SetStandardFeaturesCommandId.
        /// </summary>
        [JsonProperty("StdFea")]
        internal StandardFeatures StandardFeatures
        {
            get
            {
                return standardFeatures?.Clone();
            }
            set
            {
                if (standardFeatures != value)
                {
                    logger.Trace("{0}, {1}:SetStandardFeatures: {2}", new object[3] { Side, Index, value });
                    standardFeatures = value?.Clone();
                    CurrentFeatureValuesChanged?.Invoke();
                    OwnerHI?.RaiseDerivedPropertyChanged("CurrentFeatureValuesChanged");
                }
            }
        }

        /// <summary>
        /// Assigns the given instance directly, with no Clone, logging or change events.
        /// </summary>
        internal void SetStandardFeatures(StandardFeatures features)
        {
            standardFeatures = features;
        }

        //*************************************************************************
        // Constructor
        //*************************************************************************
        public Program(HearingInstrumentSide side, ProgramIndex index, string name = "", uint nativeEnvironmentId = DefaultEnvironmentId,
            ProgramCategory category = DefaultCategory, ProgramInputMode inputMode = DefaultInputMode)
        {
            // An empty name is replaced by DefaultName, so "P2" is used for ProgramIndex.P2.
            if (name == "")
                name = DefaultName(index);
            logger.Debug("Program Constructor Side: {0} Index: {1} Name: {2}", new object[3]
            {
        side,
        index,
        name
            });
            Side = side;
            Index = index;
            // Goes through the Name setter for truncation. OwnerHI is still null inside the
            // constructor, so no write to an instrument is attempted.
            Name = name;
            // These fields are set directly, so construction raises no notification for them.
            this.nativeEnvironmentId = nativeEnvironmentId;
            this.category = category;
            this.inputMode = inputMode;
        }

        /// <summary>
        /// Costructor for simulator/Json 
        /// </summary>
        [JsonConstructor]
        public Program()
        {
            // Leaves every field at its initialiser. Json.NET then fills the JsonProperty members,
            // including those with private or internal setters. OwnerHI is JsonIgnore, so it stays
            // null until assigned.
            logger.Debug("Program JsonConstructor", Array.Empty<object>());
        }

        //*************************************************************************
        // Check
        //*************************************************************************
        public bool SanityCheck()
        {
            // Only indices 0 to 31 pass.
            if ((int)Index < 0 || (int)Index > 31)
                return false;
            // An empty name is accepted only for IPhone and BTB on Dooku-or-later instruments.
            // Reaching that test requires OwnerHI to be set.
            if (string.IsNullOrEmpty(name))
            {
                if (!OwnerHI.Info.IsAtLeastDooku || Index != ProgramIndex.IPhone && Index != ProgramIndex.BTB)
                    return false;
            }
            // A program whose category was never set fails the check.
            if (category == default(ProgramCategory))
                return false;
            // Nested arrays are checked only when present; a null defaults or current array is
            // accepted.
            if (defaultStandardFeatures != null && !defaultStandardFeatures.SanityCheck())
                return false;
            if (standardFeatures != null)
            {
                if (!standardFeatures.SanityCheck())
                    return false;
            }
            return true;
        }

        //*************************************************************************
        // Reset, Name
        //*************************************************************************
        internal static string DefaultName(ProgramIndex programIndex)
        {
            // Numeric values 16 to 31 give "N/A" and values above 31 give null, before the switch
            // runs. Below 16, listed indices get fixed names and any other value gives null.
            if ((int)programIndex >= 16)
                return (int)programIndex <= 31 ? "N/A" : null;
            switch (programIndex)
            {
                case ProgramIndex.P1:
                    return "P1";
                case ProgramIndex.P2:
                    return "P2";
                case ProgramIndex.P3:
                    return "P3";
                case ProgramIndex.P4:
                    return "P4";
                case ProgramIndex.NotUsed:
                case ProgramIndex.NotUsedA:
                case ProgramIndex.NotUsedB:
                case ProgramIndex.NotUsedC:
                case ProgramIndex.NotUsedD:
                    return "N/A";
                case ProgramIndex.AutoPhone:
                    return "AutoPhone";
                case ProgramIndex.StreamerA:
                    return "StreamerA";
                case ProgramIndex.StreamerB:
                    return "StreamerB";
                case ProgramIndex.StreamerC:
                    return "StreamerC";
                case ProgramIndex.IPhone:
                    return "iPhone";
                case ProgramIndex.BTB:
                    return "BTB";
                case ProgramIndex.AutoPhone_BTB:
                    return "AutoPhone_BTB";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the program to the freshly-constructed state by writing backing fields directly.
        /// It raises no property notifications or feature events, so observers do not learn of the
        /// reset from this call.
        /// </summary>
        internal void Reset()
        {
            logger.Trace("{0}, {1}:Reset", new object[2]
            {
        Side,
        Index
            });
            nativeEnvironmentId = 0U;
            inputMode = ProgramInputMode.NoInputMode;
            // The default name is restored, but OriginalName keeps its previous value.
            name = DefaultName(Index);
            category = ProgramCategory.NoDevice;
            accessoryType = ProgramAccessoryType.NoAccessory;
            isAutoDAIManualProgram = false;
            isFitted = false;
            isAvailable = false;
            ResetLastKnownVolumes();
            lastKnownUnmutedMicrophoneAttenuation = HearingGlobals.DefaultAttenuation;
            lastKnownUnmutedDeviceAttenuation = HearingGlobals.DefaultAttenuation;
            lastKnownGainInfo = null;
            // Both feature arrays become null, which leaves feature lookups empty until new
            // defaults arrive. Reset does not touch the opposite side's cache.
            defaultStandardFeatures = null;
            standardFeatures = null;
            advancedFeaturesCache.Clear();
            ResetFeatureDescriptorList();
            tsgEnabled = false;
            OngoingStandardFeaturesAlignment = false;
            OngoingStandardFeaturesReapply = false;
        }

        /// <summary>
        /// Only the two volumes return to Volume.Undefined; the unmuted attenuations are left as
        /// they are.
        /// </summary>
        internal void ResetLastKnownVolumes()
        {
            logger.Trace("{0}, {1}:ResetLastKnownVolumes", new object[2]
            {
        Side,
        Index
            });
            lastKnownMicrophoneVolume = Volume.Undefined();
            lastKnownDeviceVolume = Volume.Undefined();
        }

        /// <summary>
        /// Translates a native id from older CyveZo-table instruments through a fixed switch.
        /// Traced examples: 1024 returns 9, 8 returns 50, and 4096 returns 1. Any value not listed,
        /// such as 64, falls back to 1.
        /// </summary>
        private static uint ConvertManualProgramEnvironmentIdFromP4P5CyveZoToUnified(uint p4p5CyveZoEnvironmentId)
        {
            switch ((int)p4p5CyveZoEnvironmentId)
            {
                case 1:
                case 4096:
                case 8192:
                    return 1;
                case 2:
                    return 2;
                case 4:
                    return 3;
                case 8:
                    return 50;
                case 16:
                    return 51;
                case 32:
                    return 5;
                case 128:
                    return 7;
                case 256:
                    return 6;
                case 1024:
                    return 9;
                case 2048:
                    return 8;
                case 524288:
                    return 4;
                default:
                    return 1U;
            }
        }

        private static uint ConvertManualProgramEnvironmentIdFromP4P5ObrirexToUnified(uint p4p5ObrirexEnvironmentId)
        {
            // This is the Obrirex variant. The same bit positions map to different unified ids
            // than in the CyveZo table; for example, 4 maps to 50 here and to 3 there. Unknown
            // values fall back to 1.
            switch ((int)p4p5ObrirexEnvironmentId)
            {
                case 1:
                case 2048:
                    return 1;
                case 2:
                    return 2;
                case 4:
                    return 50;
                case 8:
                    return 52;
                case 16:
                    return 3;
                case 32:
                    return 5;
                case 128:
                    return 7;
                case 512:
                    return 8;
                case 1024:
                    return 4;
                // Unlike the CyveZo table, where 1024 gives 9, this table reaches 9 only from
                // 4194304.
                case 4194304:
                    return 9;
                default:
                    return 1U;
            }
        }

        //*************************************************************************
        // Feature Descriptor
        //*************************************************************************
        private void ResetFeatureDescriptorList()
        {
            logger.Trace("{0}, {1}:ResetFeatureDescriptorList", new object[2]
            {
        Side,
        Index
            });
            // Clearing the list does not clear advancedFeaturesCache, so callers that need fresh
            // lookups clear the cache separately.
            featureDescriptors.Clear();
        }
        /// <summary>
        /// Builds one Speech.Focus value from each beamwidth and bandsplit pairing that both
        /// descriptors support, numbering valueId from 0 in a fixed order. Example: beamwidth
        /// offers Dynamic, Narrow and Wide, and bandsplit offers High and Low. The result is SF
        /// Automatic 0, SF Narrow 1 and SF Wide Low 2, with fixedBeamCount 2.
        /// </summary>
        private void AddSpeechFocusFeatureDescriptor(FeatureDescriptor beamwidthLFD, FeatureDescriptor bandsplitLFD)
        {
            List<FeatureValueDescriptor> featureValueDescriptors = new List<FeatureValueDescriptor>();
            byte valueId = 0;
            int fixedBeamCount = 0;
            // SF Automatic depends on beamwidth only; it is offered whenever ABWA Dynamic exists,
            // whatever the bandsplit values.
            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Dynamic") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("SF Automatic", valueId++));
            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Narrow") != -1 && bandsplitLFD.GetIndexOfFeatureValueWithName("High") != -1)
            {
                featureValueDescriptors.Add(new FeatureValueDescriptor("SF Narrow", valueId++));
                ++fixedBeamCount;
            }
            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Medium") != -1 && bandsplitLFD.GetIndexOfFeatureValueWithName("Medium") != -1)
            {
                featureValueDescriptors.Add(new FeatureValueDescriptor("SF Medium", valueId++));
                ++fixedBeamCount;
            }
            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Wide") != -1 && bandsplitLFD.GetIndexOfFeatureValueWithName("Mild") != -1)
            {
                featureValueDescriptors.Add(new FeatureValueDescriptor("SF Wide Mild", valueId++));
                ++fixedBeamCount;
            }
            if (beamwidthLFD.GetIndexOfFeatureValueWithName("ABWA Wide") != -1 && bandsplitLFD.GetIndexOfFeatureValueWithName("Low") != -1)
            {
                featureValueDescriptors.Add(new FeatureValueDescriptor("SF Wide Low", valueId++));
                ++fixedBeamCount;
            }
            // fixedBeamCount counts only the fixed-beam choices, not Automatic. At least two are needed, and
            // only in adaptive directionality modes, before Speech.Focus is offered. Otherwise the
            // list built above is discarded.
            if (fixedBeamCount > 1 && (inputMode == ProgramInputMode.AdaptiveDirectionality || inputMode == ProgramInputMode.AdaptiveDirectionalitySoftSwitching))
            {
                // The synthetic descriptor takes beamwidth's slot index. Writes still go through
                // SetCurrentSpeechFocusToFeatureValueWithIndex, which updates both underlying
                // slots.
                FeatureDescriptor feature = new FeatureDescriptor("Speech.Focus", beamwidthLFD.IndexInStandardFeatures, featureValueDescriptors);
                logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", new object[3]
                {
          Side,
          Index,
          feature
                });
                featureDescriptors.Add(feature);
            }
        }

        /// <summary>
        /// Collapses Left/Right-suffixed natural-sound values into side-neutral names. A pair is
        /// offered only when both halves exist, and values are numbered from 0. Unlike
        /// Speech.Focus, the descriptor is always added, even when it holds only Off or no values
        /// at all.
        /// </summary>
        private void AddNatucyveZosUnifiedFeatureDescriptor(FeatureDescriptor natSoundFD)
        {
            List<FeatureValueDescriptor> featureValueDescriptors = new List<FeatureValueDescriptor>();
            byte valueId = 0;
            if (natSoundFD.GetIndexOfFeatureValueWithName("Off") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Off", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Beach waves on rock-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Beach waves on rock-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Beach waves on rock", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Brook-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Brook-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Brook", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Idyllic beach-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Idyllic beach-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Idyllic beach", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Ocean surf-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Ocean surf-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Ocean surf", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Ocean waves", valueId++));
            if (natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves on shore-Left") != -1 && natSoundFD.GetIndexOfFeatureValueWithName("Ocean waves on shore-Right") != -1)
                featureValueDescriptors.Add(new FeatureValueDescriptor("Ocean waves on shore", valueId++));
            // Shares the Tsg.NaturalSound slot index, and
            // SetCurrentNatucyveZosUnifiedToFeatureValueWithIndex writes through that descriptor.
            FeatureDescriptor feature = new FeatureDescriptor("Tsg.NaturalSound.Unified", natSoundFD.IndexInStandardFeatures, featureValueDescriptors);
            logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", new object[3]
            {
        Side,
        Index,
        feature
            });
            featureDescriptors.Add(feature);
        }

        /// <summary>
        /// Appends a database descriptor, then derives the synthetic ones. Whichever of beamwidth
        /// or bandsplit arrives second finds both in the list and triggers Speech.Focus.
        /// Tsg.NaturalSound immediately adds its unified counterpart. Synthetic descriptors skip
        /// the more-than-one-value test that InitialiseFeatureDescriptors applies.
        /// </summary>
        private void AddFeatureDescriptor(FeatureDescriptor newFD)
        {
            logger.Trace("{0}, {1}:AddFeatureDescriptor: {2}", new object[3]
            {
        Side,
        Index,
        newFD
            });
            featureDescriptors.Add(newFD);
            if (newFD.Name == "Directionality.BeamwidthLevel" || newFD.Name == "Directionality.BandsplitLevel")
            {
                FeatureDescriptor beamwidthLFD = null;
                FeatureDescriptor bandsplitLFD = null;
                foreach (FeatureDescriptor current in featureDescriptors)
                {
                    if (current.Name == "Directionality.BeamwidthLevel")
                        beamwidthLFD = current;
                    if (current.Name == "Directionality.BandsplitLevel")
                        bandsplitLFD = current;
                }
                if (beamwidthLFD != null && bandsplitLFD != null)
                    AddSpeechFocusFeatureDescriptor(beamwidthLFD, bandsplitLFD);
            }
            else
            {
                if (!(newFD.Name == "Tsg.NaturalSound"))
                    return;
                AddNatucyveZosUnifiedFeatureDescriptor(newFD);
            }
        }

        /// <summary>
        /// Rebuilds the descriptor list from the feature database for the owner's platform, form
        /// factor and this program's unified environment id. Each enabled slot in the defaults is
        /// turned into a descriptor, filtered by feature-specific rules and passed to
        /// AddFeatureDescriptor. With no owner, a Palpatine4 platform, an empty query or null
        /// defaults, the list stays empty.
        /// </summary>
        internal void InitialiseFeatureDescriptors()
        {
            logger.Trace("{0}, {1}:InitialiseFeatureDescriptors",
                new object[2]
                {
                    Side,
                    Index
                });
            // Clearing first ensures that any early abandonment leaves an empty list rather than
            // stale descriptors.
            featureDescriptors.Clear();
            if (OwnerHI == null)
            {
                logger.Trace(" - Abandoned as owner hearing instrument has not yet been set !!!", Array.Empty<object>());
            }
            else
            {
                ProductInformationPlatform platform = OwnerHI.Info.ProductInfo.Platform;
                if (platform == ProductInformationPlatform.Palpatine4)
                {
                    logger.Trace(" - Abandoned as owner hearing instrument is palpatine 4 !!!", Array.Empty<object>());
                }
                else
                {

                    FeatureDatabaseSession instanceSession = new FeatureDatabaseSession();
                    // The query is limited to a single unified environment id, so later name and
                    // value lookups resolve against this program's environment.
                    if (instanceSession.PerformQueryForPlatform(platform, 
                        OwnerHI.Info.ProductInfo.FormFactor, 
                        new List<uint>()
                        {
                                UnifiedEnvironmentId
                        }) == 0)
                    {
                        logger.Trace(" - Abandoned as feature database query result is empty !!!", Array.Empty<object>());
                        // The query result is cleaned up on both the empty path and the completed
                        // path.
                        instanceSession.CleanupQueryResult();
                    }
                    else
                    {
                        if (defaultStandardFeatures != null)
                        {
                            // Iterates every slot of the default array. Slots equal to
                            // StandardFeatureDisabled have no feature and are skipped.
                            for (int index = 0; index < DefaultStandardFeatures.NbOfStandardFeatures; ++index)
                            {
                                var featureValueCommandId = defaultStandardFeatures[index];
                                if (featureValueCommandId != StandardFeatures.StandardFeatureDisabled)
                                {
                                    // An unknown command id is logged as an error and skipped; the
                                    // remaining slots still proceed.
                                    string featureNameForCmid = instanceSession.GetFeatureNameForFeatureValueCommandId(platform, featureValueCommandId, UnifiedEnvironmentId);
                                    if (featureNameForCmid == null)
                                    {
                                        logger.Error(" - Feature command id {0} and unified environment id {1} is not supported", featureValueCommandId, UnifiedEnvironmentId);
                                    }
                                    else
                                    {
                                        logger.Trace(" - Feature name for feature value command id {0} and unified environment id {1} is: {2}",
                                            featureValueCommandId,
                                            UnifiedEnvironmentId,
                                            featureNameForCmid);
                                        List<FeatureValueDescriptor> featureDescriptorsForFeature = instanceSession.GetFeatureValueDescriptorsForFeature(platform, featureNameForCmid, UnifiedEnvironmentId);
                                        FeatureDescriptor newFD = new FeatureDescriptor(featureNameForCmid, index, featureDescriptorsForFeature);
                                        // The fitted default value's name drives the special cases
                                        // below. It may be null if the command id is absent from
                                        // the descriptor.
                                        string valueWithCommandId = newFD.GetNameForFeatureValueWithCommandId(featureValueCommandId);
                                        bool addFeature = false;
                                        // Pnr.Mode is hidden entirely when its fitted value is
                                        // Disable or "Off - PerEnvironment". Otherwise Disable is
                                        // removed, PerEnvironment is kept only when fitted or on
                                        // OTC instruments, and "Off - PerEnvironment" is kept only
                                        // on Dooku-or-later.
                                        if (featureNameForCmid == "Pnr.Mode")
                                        {
                                            if (valueWithCommandId != "PerEnvironment" && !OwnerHI.Info.IsOTC)
                                                newFD.RemoveFeatureValueWithName("PerEnvironment");
                                            if (valueWithCommandId != "Disable" && valueWithCommandId != "Off - PerEnvironment")
                                            {
                                                newFD.RemoveFeatureValueWithName("Disable");
                                                if (!OwnerHI.Info.IsAtLeastDooku)
                                                    newFD.RemoveFeatureValueWithName("Off - PerEnvironment");
                                                addFeature = true;
                                            }
                                            else
                                                logger.Trace(" - Feature not added because fitted feature value is: {0}", valueWithCommandId);
                                        }
                                        else if (featureNameForCmid == "WindNoiseReduction")
                                        {
                                            ProductInformationMicrophoneConfiguration microphoneConfiguration = ProductInformationMicrophoneConfiguration.None;
                                            if (OwnerHI != null)
                                                microphoneConfiguration = OwnerHI.Info.ProductInfo.MicrophoneConfiguration;
                                            if (microphoneConfiguration != ProductInformationMicrophoneConfiguration.None && microphoneConfiguration != ProductInformationMicrophoneConfiguration.Single)
                                            {
                                                if (OwnerHI.Info.IsAtLeastDooku || valueWithCommandId != "Off")
                                                {
                                                    if (!OwnerHI.Info.IsAtLeastDooku)
                                                        newFD.RemoveFeatureValueWithName("Off");
                                                    addFeature = true;
                                                }
                                                else
                                                    logger.Trace(" - Feature not added because fitted feature value is: {0}", valueWithCommandId);
                                            }
                                            else
                                                logger.Trace(" - Feature not added because microphone configuration is: {0}", microphoneConfiguration);
                                        }
                                        else if (!TSGEnabled && AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains<string>(featureNameForCmid))
                                        {
                                            logger.Trace(" - Feature not added because tsg is not enabled", Array.Empty<object>());
                                        }
                                        else
                                            addFeature = true;
                                        // A feature needs at least two values to be offered; a
                                        // single-value descriptor gives nothing to choose.
                                        if (addFeature && newFD.FeatureValueDescriptors.Count > 1)
                                            AddFeatureDescriptor(newFD);
                                    }
                                }
                            }
                        }
                        instanceSession.CleanupQueryResult();
                    }
                }
            }
        }


        /// <summary>
        /// Raw lookup with no filtering, caching or opposite-side fallback, unlike
        /// GetFeatureDescriptorForFeatureWithName. Returns null when no descriptor has the name.
        /// </summary>
        internal FeatureDescriptor LookupFeatureDescriptor(string featureName)
        {
            foreach (FeatureDescriptor featureDescriptor in featureDescriptors)
            {
                if (featureDescriptor.Name == featureName)
                    return featureDescriptor;
            }
            return null;
        }
        //*************************************************************************
        // Advanced Features
        //*************************************************************************
        private string InternalGetDefFeatValNameForFeatWithName(string featureName)
        {
            FeatureDescriptor featureDescriptor = LookupFeatureDescriptor(featureName);
            if (featureDescriptor != null)
            {
                byte commandId = defaultStandardFeatures[featureDescriptor.IndexInStandardFeatures];
                return featureDescriptor.GetNameForFeatureValueWithCommandId(commandId);
            }
            return null;
        }

        /// <summary>
        /// Decides whether a feature is exposed for this program and returns its descriptor, or
        /// null. Checks run in order: the global disable list, the owner and configuration, the
        /// cache, product support, TSG borrowing, then feature-specific rules over the local list.
        /// Only non-null results are cached.
        /// </summary>
        public FeatureDescriptor GetFeatureDescriptorForFeatureWithName(string featureName)
        {
            if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.StandardFeaturesDisabled.Contains(featureName))
                return null;
            // An unassigned hearing-system configuration hides every advanced feature, as does a
            // missing owner.
            if (this.OwnerHI == null || this.OwnerHI.Owner == null || this.OwnerHI.Owner.Configuration == HearingSystemConfiguration.NotAssigned)
                return null;
            if (advancedFeaturesCache.HasFeatureDescriptor(featureName))
            {
                FeatureDescriptor featureDescriptor = advancedFeaturesCache.GetFeatureDescriptor(featureName);
                if (featureDescriptor != null)
                    return featureDescriptor;
            }
            // The cache entry is reset to null before evaluation, so a lookup that fails any later
            // check leaves a null entry, and the next call evaluates again.
            advancedFeaturesCache.SetFeatureDescriptor(featureName, null);
            if (AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains<string>(featureName) && !this.OwnerHI.Owner.IsSoundEnhancerSupported())
                return null;
            if (AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains<string>(featureName))
            {
                if (!this.OwnerHI.Owner.IsTinnitusManagerSupported())
                    return null;
                // With TSG off on this side, a tinnitus feature is borrowed from the opposite
                // program when that instrument is in use and has TSG on. The copy gets index -1,
                // marking it as having no slot in this side's array. Recursion stops because the
                // opposite side, having TSG on, skips this branch.
                if (!TSGEnabled)
                {
                    HearingInstrument instrumentForSide = this.OwnerHI.Owner.GetHearingInstrumentForSide(this.Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                    Program programForIndex = instrumentForSide.GetProgramForIndex(this.Index) as Program;
                    if (!instrumentForSide.IsInUse || !programForIndex.TSGEnabled)
                        return null;
                    if (programForIndex.GetFeatureDescriptorForFeatureWithName(featureName) != null)
                    {
                        FeatureDescriptor featureDescriptor = new FeatureDescriptor(featureName, -1, programForIndex.GetFeatureDescriptorForFeatureWithName(featureName).FeatureValueDescriptors);
                        advancedFeaturesCache.SetFeatureDescriptor(featureName, featureDescriptor);
                        return featureDescriptor;
                    }
                    return null;
                }
            }
            foreach (FeatureDescriptor featureDescriptor in featureDescriptors)
            {
                if (featureDescriptor.Name == featureName)
                {
                    // Speech.Focus is exposed only when both underlying directionality features
                    // pass their own checks and the owner does not report the feature as different
                    // or equal for BiCros.
                    if (featureName == "Speech.Focus")
                    {
                        if (GetFeatureDescriptorForFeatureWithName("Directionality.BeamwidthLevel") != null && GetFeatureDescriptorForFeatureWithName("Directionality.BandsplitLevel") != null)
                        {
                            if (OwnerHI.Owner.IsDefaultFeatureValuesForFeatureDifferentOrIsEqualForBiCros(Index, featureDescriptor.Name))
                                return null;
                            advancedFeaturesCache.SetFeatureDescriptor(featureName, featureDescriptor);
                            return featureDescriptor;
                        }
                        return null;
                    }
                    // On OTC instruments, a binaural difference does not hide the feature;
                    // elsewhere it does.
                    if (OwnerHI.Owner.IsDefaultFeatureValuesForFeatureDifferentOrIsEqualForBiCros(this.Index, featureDescriptor.Name) && !this.OwnerHI.Info.IsOTC)
                        return null;
                    // Both natural-sound descriptors depend on the fitted default of
                    // Tsg.NaturalSound. A null name hides them. An Off default hides them on older
                    // instruments but not on Dooku-or-later.
                    if (featureName == "Tsg.NaturalSound" || featureName == "Tsg.NaturalSound.Unified")
                    {
                        string soundFeatureValueName = InternalGetDefFeatValNameForFeatWithName("Tsg.NaturalSound");
                        if (soundFeatureValueName == null || soundFeatureValueName == "Off" && !this.OwnerHI.Info.IsAtLeastDooku)
                            return null;
                    }
                    // Amplitude-modulation attenuation is tied to the natural-sound default. A
                    // binaural difference in Tsg.NaturalSound hides it. Older instruments show it
                    // only when natural sound is fitted Off; Dooku-or-later show it for any
                    // non-null name.
                    if (featureName == "Tsg.AmplitudeModulationAttenuation")
                    {
                        string soundFeatureValueName = InternalGetDefFeatValNameForFeatWithName("Tsg.NaturalSound");
                        if (this.OwnerHI.Owner.IsDefaultFeatureValuesForFeatureDifferentOrIsEqualForBiCros(this.Index, "Tsg.NaturalSound"))
                            soundFeatureValueName = null;
                        if (soundFeatureValueName == null || soundFeatureValueName != "Off" && !this.OwnerHI.Info.IsAtLeastDooku)
                            return null;
                    }
                    // Cutoff frequencies follow the two TSG features above. Dooku-or-later need
                    // both descriptors; older instruments need at least one of them.
                    if (featureName == "Tsg.LowpassCutoffFrequency" || featureName == "Tsg.HighpassCutoffFrequency")
                    {
                        FeatureDescriptor naturalSoundDescriptor = this.GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound");
                        FeatureDescriptor amplitudeModulationDescriptor = this.GetFeatureDescriptorForFeatureWithName("Tsg.AmplitudeModulationAttenuation");
                        if (this.OwnerHI.Info.IsAtLeastDooku)
                        {
                            if (naturalSoundDescriptor == null || amplitudeModulationDescriptor == null)
                                return null;
                        }
                        if (!this.OwnerHI.Info.IsAtLeastDooku && naturalSoundDescriptor == null && amplitudeModulationDescriptor == null)
                            return null;
                    }
                    this.advancedFeaturesCache.SetFeatureDescriptor(featureName, featureDescriptor);
                    return featureDescriptor;
                }
            }
            return null;
        }
        /// <summary>
        /// Short-circuits, so tinnitus features are evaluated only when no sound-enhancer feature
        /// is exposed.
        /// </summary>
        public bool AnyEnabledFeatures()
        {
            return this.AnyEnabledSoundEnhancerFeatures() || this.AnyEnabledTinnitusManagerFeatures();
        }

        public bool AnyEnabledSoundEnhancerFeatures()
        {
            // Each name goes through the full lookup, so this call also fills
            // advancedFeaturesCache as it proceeds. Any stops at the first exposed feature.
            return AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Any<string>(featureName => this.GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        public bool AnyEnabledHighLevelSoundEnhancerFeatures()
        {
            return AdvancedFeaturesGlobals.FeatureNamesHighLevelSoundEnhancer.Any<string>(
                featureName => this.GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        /// <summary>
        /// Serialised and logged on set. The setter raises no notification and does not clear the
        /// cache or rebuild descriptors. HasDevice, DeviceType and the tinnitus lookups read the
        /// new value on their next evaluation.
        /// </summary>
        [JsonProperty]
        public bool TSGEnabled
        {
            get
            {
                return tsgEnabled;
            }
            internal set
            {
                logger.Trace("{0}, {1}:SetTSGEnabled: {2}", new object[3]
                {
          Side,
          Index,
          value
                });
                tsgEnabled = value;
            }
        }
        public bool AnyEnabledTinnitusManagerFeatures()
        {
            return AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Any<string>(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }
        /// <summary>
        /// True only when every name in the required list is exposed. An empty list would give
        /// true.
        /// </summary>
        public bool RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled()
        {
            return AdvancedFeaturesGlobals.RequiredFeatureNamesForTinnitusManagerNoiseWithSoundVariation.All<string>(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }
        public bool RequiredNatucyveZosTinnitusManagerFeaturesEnabled()
        {
            return AdvancedFeaturesGlobals.RequiredFeatureNamesForTinnitusManagerNatucyveZos.All<string>(featureName => GetFeatureDescriptorForFeatureWithName(featureName) != null);
        }

        /// <summary>
        /// True when either the noise-with-sound-variation set or the natural-sound set is fully
        /// exposed.
        /// </summary>
        public bool AnyEnabledHighLevelTinnitusManagerFeatures()
        {
            return RequiredNoiseWithSoundVariationTinnitusManagerFeaturesEnabled() || RequiredNatucyveZosTinnitusManagerFeaturesEnabled();
        }
        /// <summary>
        /// Derive the index of a combined Speechfocus featurevalue out of Beamwidth 
        /// and Bandsplit featurevalues.
        /// </summary>
        public int DeriveIndexOfSpeechFocusFeatureValue(string beamwidthLFVN, string bandsplitLFVN)
        {
            // Maps a beamwidth and bandsplit value-name pair to an index in the Speech.Focus
            // descriptor. Only beamwidth selects the value, except for ABWA Wide, where Low gives
            // SF Wide Low and any other bandsplit gives SF Wide Mild. An empty name, or an
            // unrecognised or null beamwidth name, yields -1.
            if (beamwidthLFVN != "" && bandsplitLFVN != "")
            {
                FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName("Speech.Focus");
                if (beamwidthLFVN == "ABWA Dynamic")
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName("SF Automatic");
                if (beamwidthLFVN == "ABWA Narrow")
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName("SF Narrow");
                if (beamwidthLFVN == "ABWA Medium")
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName("SF Medium");
                if (beamwidthLFVN == "ABWA Wide")
                {
                    if (bandsplitLFVN == "Low")
                        return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName("SF Wide Low");
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName("SF Wide Mild");
                }
            }
            return -1;
        }

        public int DeriveIndexOfNatucyveZosUnifiedFeatureValue(string natucyveZosFVN)
        {
            if (natucyveZosFVN != "")
            {
                FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound.Unified");
                // Converts a side-specific natural-sound name to its unified name through
                // AdvancedFeaturesGlobals, then looks that name up in the unified descriptor.
                string valueNameFromNatucyveZosName = AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(natucyveZosFVN);
                return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName(valueNameFromNatucyveZosName);
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the fitted default value. The synthetic features are derived from
        /// their underlying features. Local slots are read from this side's defaults, or from the
        /// opposite side's when this instrument is a BiCros transmitter. Borrowed descriptors with
        /// index -1 read the opposite program. Every unresolved case gives -1.
        /// </summary>
        public int GetIndexOfDefaultFeatureValueForFeatureWithName(string featureName)
        {
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName != null)
            {
                string valueName;
                string bandsplitValueName;
                if (featureDescriptorForFeatureWithName.Name == "Speech.Focus")
                {
                    valueName = this.GetDefaultFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
                    bandsplitValueName = this.GetDefaultFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel");
                    return this.DeriveIndexOfSpeechFocusFeatureValue(valueName, bandsplitValueName);
                }
                if (featureDescriptorForFeatureWithName.Name == "Tsg.NaturalSound.Unified")
                {
                    valueName = this.GetDefaultFeatureValueNameForFeatureWithName("Tsg.NaturalSound");
                    return this.DeriveIndexOfNatucyveZosUnifiedFeatureValue(valueName);
                }
                byte commandId;
                if (featureDescriptorForFeatureWithName.IndexInStandardFeatures != -1)
                {
                    commandId = 0;
                    // A BiCros transmitter applies this side's slot index to the opposite
                    // program's default array, which must therefore share the same layout.
                    if (IsHiBicross() && IsHiTransmitter())
                    {
                        HearingInstrument instrumentForSide = this.OwnerHI.Owner.GetHearingInstrumentForSide(this.Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                        commandId = (instrumentForSide.GetProgramForIndex(Index) as Program).defaultStandardFeatures[featureDescriptorForFeatureWithName.IndexInStandardFeatures];
                        return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithCommandId(commandId);
                    }
                    commandId = this.defaultStandardFeatures[featureDescriptorForFeatureWithName.IndexInStandardFeatures];
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithCommandId(commandId);
                }
                // Index -1 marks a descriptor borrowed from the opposite side. The value comes
                // from that program's defaults and is resolved against that program's own
                // descriptor.
                if (this.OwnerHI == null || this.OwnerHI.Owner == null)
                    return -1;
                HearingInstrument otherInstrument = this.OwnerHI.Owner.GetHearingInstrumentForSide(this.Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                Program programForIndex = otherInstrument.GetProgramForIndex(Index) as Program;
                if (!otherInstrument.IsInUse)
                    return -1;
                FeatureDescriptor otherFeatureDescriptor = programForIndex.GetFeatureDescriptorForFeatureWithName(featureName);
                if (otherFeatureDescriptor == null)
                    return -1;
                commandId = programForIndex.defaultStandardFeatures[otherFeatureDescriptor.IndexInStandardFeatures];
                // Natural-sound values carry a side suffix. The opposite side's value name is
                // converted to its unified name and then to this side's name, and the command id
                // is looked up again from that name.
                if (featureName == "Tsg.NaturalSound")
                {
                    string nameForFeatureValueCommandId = otherFeatureDescriptor.GetNameForFeatureValueWithCommandId(commandId);
                    string natucyveZosFeatureValueNameFromNatucyveZosName = AdvancedFeaturesGlobals.DeriveNatucyveZosFeatureValueNameFromNatucyveZosUnifiedFeatureValueName(AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(nameForFeatureValueCommandId), this.Side);
                    commandId = otherFeatureDescriptor.GetCommandIdForFeatureValueWithName(natucyveZosFeatureValueNameFromNatucyveZosName);
                }
                return otherFeatureDescriptor.GetIndexOfFeatureValueWithCommandId(commandId);
            }
            return -1;
        }

        /// <summary>
        /// Resolves the default index first and converts it to a value name. A hidden feature or an
        /// index of -1 gives null.
        /// </summary>
        public string GetDefaultFeatureValueNameForFeatureWithName(string featureName)
        {
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName != null)
            {
                int valueWithName = this.GetIndexOfDefaultFeatureValueForFeatureWithName(featureName);
                if (valueWithName != -1)
                    return featureDescriptorForFeatureWithName.GetNameForFeatureValueWithIndex(valueWithName);
            }
            return null;
        }

        /// <summary>
        /// Same resolution path as the default-value lookup, but reads the current standardFeatures
        /// arrays on this or the opposite program. AnyChangedFeaturesInFeatureSet compares the two
        /// names this path and its default counterpart produce.
        /// </summary>
        public int GetIndexOfCurrentFeatureValueForFeatureWithName(string featureName)
        {
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName != null)
            {
                string valueName;
                string bandsplitValueName;
                if (featureDescriptorForFeatureWithName.Name == "Speech.Focus")
                {
                    valueName = this.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
                    bandsplitValueName = this.GetCurrentFeatureValueNameForFeatureWithName("Directionality.BandsplitLevel");
                    return this.DeriveIndexOfSpeechFocusFeatureValue(valueName, bandsplitValueName);
                }
                if (featureDescriptorForFeatureWithName.Name == "Tsg.NaturalSound.Unified")
                {
                    valueName = this.GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound");
                    return this.DeriveIndexOfNatucyveZosUnifiedFeatureValue(valueName);
                }
                byte commandId;
                if (featureDescriptorForFeatureWithName.IndexInStandardFeatures != -1)
                {
                    commandId = 0;
                    if (this.IsHiBicross() && this.IsHiTransmitter())
                    {
                        HearingInstrument instrumentForSide = this.OwnerHI.Owner.GetHearingInstrumentForSide(this.Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                        commandId = (instrumentForSide.GetProgramForIndex(this.Index) as Program).standardFeatures[featureDescriptorForFeatureWithName.IndexInStandardFeatures];
                        return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithCommandId(commandId);
                    }
                    commandId = this.standardFeatures[featureDescriptorForFeatureWithName.IndexInStandardFeatures];
                    return featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithCommandId(commandId);
                }
                if (this.OwnerHI == null || this.OwnerHI.Owner == null)
                    return -1;
                HearingInstrument otherInstrument = this.OwnerHI.Owner.GetHearingInstrumentForSide(this.Side == HearingInstrumentSide.Right ? HearingInstrumentSide.Left : HearingInstrumentSide.Right) as HearingInstrument;
                Program programForIndex = otherInstrument.GetProgramForIndex(this.Index) as Program;
                if (!otherInstrument.IsInUse)
                    return -1;
                FeatureDescriptor otherFeatureDescriptor = programForIndex.GetFeatureDescriptorForFeatureWithName(featureName);
                if (otherFeatureDescriptor == null)
                    return -1;
                commandId = programForIndex.standardFeatures[otherFeatureDescriptor.IndexInStandardFeatures];
                if (featureName == "Tsg.NaturalSound")
                {
                    string nameForFeatureValueCommandId = otherFeatureDescriptor.GetNameForFeatureValueWithCommandId(commandId);
                    string natucyveZosFeatureValueNameFromNatucyveZosName = AdvancedFeaturesGlobals.DeriveNatucyveZosFeatureValueNameFromNatucyveZosUnifiedFeatureValueName(AdvancedFeaturesGlobals.DeriveNatucyveZosUnifiedFeatureValueNameFromNatucyveZosFeatureValueName(nameForFeatureValueCommandId), this.Side);
                    commandId = otherFeatureDescriptor.GetCommandIdForFeatureValueWithName(natucyveZosFeatureValueNameFromNatucyveZosName);
                }
                return otherFeatureDescriptor.GetIndexOfFeatureValueWithCommandId(commandId);
            }
            return -1;
        }

        /// <summary>
        /// Name counterpart of the current index. It returns null when the feature is hidden or the
        /// index cannot be resolved.
        /// </summary>
        public string GetCurrentFeatureValueNameForFeatureWithName(string featureName)
        {
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName != null)
            {
                int valueWithName = this.GetIndexOfCurrentFeatureValueForFeatureWithName(featureName);
                if (valueWithName != -1)
                    return featureDescriptorForFeatureWithName.GetNameForFeatureValueWithIndex(valueWithName);
            }
            return null;
        }

        /// <summary>
        /// Writes one command id into the current array. Outside the BiCros transmitter case, a
        /// descriptor with index -1 or a slot holding byte.MaxValue leaves the array untouched. A
        /// BiCros transmitter also leaves slots that hold 19 or 20 untouched.
        /// </summary>
        private void SetStandardFeaturesCommandId(byte commandId, FeatureDescriptor featureDescriptor)
        {
            if (IsHiBicross() && IsHiTransmitter())
            {
                int firstKeptCommandId = 19;
                int secondKeptCommandId = 20;
                bool holdsKeptCommandId = standardFeatures[featureDescriptor.IndexInStandardFeatures] == firstKeptCommandId || standardFeatures[featureDescriptor.IndexInStandardFeatures] == secondKeptCommandId;
                if (featureDescriptor.IndexInStandardFeatures == -1 || standardFeatures[featureDescriptor.IndexInStandardFeatures] == byte.MaxValue || holdsKeptCommandId)
                    return;
            }
            if (featureDescriptor.IndexInStandardFeatures == -1 || standardFeatures[featureDescriptor.IndexInStandardFeatures] == byte.MaxValue)
                return;
            // The write clones the array, changes one slot and assigns through the
            // StandardFeatures property, so the setter's comparison, logging and change events all
            // run.
            StandardFeatures newStandardFeatures = this.standardFeatures.Clone();
            newStandardFeatures[featureDescriptor.IndexInStandardFeatures] = commandId;
            this.StandardFeatures = newStandardFeatures;
        }

        /// <summary>
        /// Both BiCros helpers dereference OwnerHI, so their callers need an owner.
        /// </summary>
        private bool IsHiTransmitter()
        {
            return this.OwnerHI.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosTransmitterMode);
        }

        private bool IsHiBicross()
        {
            return this.OwnerHI.SupportedHIFeatures.Contains(SupportedFeatures.BiCrosEnabled);
        }

        /// <summary>
        /// Translates a Speech.Focus choice into its beamwidth and bandsplit command ids. For
        /// example, SF Wide Low gives ABWA Wide with Low, and SF Automatic gives ABWA Dynamic with
        /// Medium. The two slots are written one after the other, each raising its own change
        /// event, and one melody follows.
        /// </summary>
        private void SetCurrentSpeechFocusToFeatureValueWithIndex(FeatureDescriptor featureDescriptor, int featureValueIndex, bool playMelody = true)
        {
            string nameForFeatureValueWithIndex = featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
            if (nameForFeatureValueWithIndex != null)
            {
                FeatureDescriptor beamwidthDescriptor = this.GetFeatureDescriptorForFeatureWithName("Directionality.BeamwidthLevel");
                FeatureDescriptor bandsplitDescriptor = this.GetFeatureDescriptorForFeatureWithName("Directionality.BandsplitLevel");
                byte beamwidthCommandId = byte.MaxValue;
                byte bandsplitCommandId = byte.MaxValue;
                switch (nameForFeatureValueWithIndex)
                {
                    case "SF Automatic":
                        beamwidthCommandId = beamwidthDescriptor.GetCommandIdForFeatureValueWithName("ABWA Dynamic");
                        bandsplitCommandId = bandsplitDescriptor.GetCommandIdForFeatureValueWithName("Medium");
                        break;
                    case "SF Narrow":
                        beamwidthCommandId = beamwidthDescriptor.GetCommandIdForFeatureValueWithName("ABWA Narrow");
                        bandsplitCommandId = bandsplitDescriptor.GetCommandIdForFeatureValueWithName("High");
                        break;
                    case "SF Medium":
                        beamwidthCommandId = beamwidthDescriptor.GetCommandIdForFeatureValueWithName("ABWA Medium");
                        bandsplitCommandId = bandsplitDescriptor.GetCommandIdForFeatureValueWithName("Medium");
                        break;
                    case "SF Wide Mild":
                        beamwidthCommandId = beamwidthDescriptor.GetCommandIdForFeatureValueWithName("ABWA Wide");
                        bandsplitCommandId = bandsplitDescriptor.GetCommandIdForFeatureValueWithName("Mild");
                        break;
                    case "SF Wide Low":
                        beamwidthCommandId = beamwidthDescriptor.GetCommandIdForFeatureValueWithName("ABWA Wide");
                        bandsplitCommandId = bandsplitDescriptor.GetCommandIdForFeatureValueWithName("Low");
                        break;
                }
                this.SetStandardFeaturesCommandId(beamwidthCommandId, beamwidthDescriptor);
                this.SetStandardFeaturesCommandId(bandsplitCommandId, bandsplitDescriptor);
                if (!playMelody || this.OwnerHI == null)
                    return;
                this.OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
            }
        }

        /// <summary>
        /// Off maps straight to the Tsg.NaturalSound Off command. Any other unified name is first
        /// converted to the side-specific name for this.Side, whose command id is then written into
        /// the natural-sound slot.
        /// </summary>
        private void SetCurrentNatucyveZosUnifiedToFeatureValueWithIndex(FeatureDescriptor featureDescriptor, int featureValueIndex, bool playMelody = true)
        {
            string nameForFeatureValueWithIndex = featureDescriptor.GetNameForFeatureValueWithIndex(featureValueIndex);
            if (nameForFeatureValueWithIndex != null)
            {
                FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName("Tsg.NaturalSound");
                byte commandId = byte.MaxValue;
                if (nameForFeatureValueWithIndex == "Off")
                {
                    commandId = featureDescriptorForFeatureWithName.GetCommandIdForFeatureValueWithName("Off");
                }
                else
                {
                    if (this.GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound.Unified") == "Off")
                    {
                        this.GetDefaultFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
                        this.GetDefaultFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                    }
                    string featureValueName = AdvancedFeaturesGlobals.DeriveNatucyveZosFeatureValueNameFromNatucyveZosUnifiedFeatureValueName(nameForFeatureValueWithIndex, this.Side);
                    commandId = featureDescriptorForFeatureWithName.GetCommandIdForFeatureValueWithName(featureValueName);
                }
                this.SetStandardFeaturesCommandId(commandId, featureDescriptorForFeatureWithName);
                if (!playMelody || this.OwnerHI == null)
                    return;
                this.OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
            }
        }

        /// <summary>
        /// Corrects cutoff pairs after a write. A low-pass change to Off/Off sets high-pass to
        /// 500Hz, and 2000Hz/2000Hz sets 1500Hz. A high-pass change to Off/Off sets low-pass to
        /// 8000Hz on D1 gain, otherwise 6000Hz, and 2000Hz/2000Hz sets 3000Hz. Corrections play no
        /// melody, and the nested call they trigger finds no matching pair, so it stops.
        /// </summary>
        private void PreventInvalidCutoffFrequencyCombinations(FeatureDescriptor featureDescriptor, int featureValueIndex)
        {
            if (featureDescriptor.Name == "Tsg.LowpassCutoffFrequency")
            {
                // The value being set is read from the descriptor by index, while the other
                // cutoff's current value is looked up by name. Nothing is corrected when the other
                // cutoff cannot be resolved.
                string lowpassValueName = featureDescriptor.FeatureValueDescriptors[featureValueIndex].Name;
                string highpassValueName = this.GetCurrentFeatureValueNameForFeatureWithName("Tsg.HighpassCutoffFrequency");
                if (highpassValueName != null)
                {
                    if (lowpassValueName == "Off" && highpassValueName == "Off")
                    {
                        this.SetCurrentFeatureValueForFeatureWithName("Tsg.HighpassCutoffFrequency", "500Hz", false);
                    }
                    else
                    {
                        if (!(lowpassValueName == "2000Hz") || !(highpassValueName == "2000Hz"))
                            return;
                        this.SetCurrentFeatureValueForFeatureWithName("Tsg.HighpassCutoffFrequency", "1500Hz", false);
                    }
                }
            }
            else
            {
                if (!(featureDescriptor.Name == "Tsg.HighpassCutoffFrequency"))
                    return;
                string lowpassValueName = this.GetCurrentFeatureValueNameForFeatureWithName("Tsg.LowpassCutoffFrequency");
                string highpassValueName = featureDescriptor.FeatureValueDescriptors[featureValueIndex].Name;
                if (lowpassValueName != null)
                {
                    if (lowpassValueName == "Off" && highpassValueName == "Off")
                    {
                        if (this.OwnerHI.GainInfo.IsD1)
                        {
                            this.SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "8000Hz", false);
                        }
                        else
                        {
                            this.SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "6000Hz", false);
                            return;
                        }
                    }
                    else
                    {
                        if (!(lowpassValueName == "2000Hz") || !(highpassValueName == "2000Hz"))
                            return;
                        this.SetCurrentFeatureValueForFeatureWithName("Tsg.LowpassCutoffFrequency", "3000Hz", false);
                    }
                }
            }
        }
        /// <summary>
        /// Entry point for index-based writes. The synthetic features route to their dedicated
        /// setters. Other features map the index to a command id, write it, correct cutoff pairs
        /// and play the volume-change melody when requested. A hidden feature is ignored.
        /// </summary>
        public void SetCurrentFeatureValueToFeatureValueWithIndex(string featureName, int featureValueIndex, bool playMelody = true)
        {
            logger.Trace("{0}, {1}:SetCurrentFeatureValueToFeatureValueWithIndex FeatureName: {2} FeatureValueIndex: {3} PlayMelody: {4}", new object[5]
            {
        Side,
        Index,
        featureName,
        featureValueIndex,
        playMelody
            });
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName != null)
            {
                if (featureDescriptorForFeatureWithName.Name == "Speech.Focus")
                {
                    this.SetCurrentSpeechFocusToFeatureValueWithIndex(featureDescriptorForFeatureWithName, featureValueIndex, playMelody);
                }
                else
                {
                    if (featureDescriptorForFeatureWithName.Name == "Tsg.NaturalSound.Unified")
                    {
                        this.SetCurrentNatucyveZosUnifiedToFeatureValueWithIndex(featureDescriptorForFeatureWithName, featureValueIndex, playMelody);
                    }
                    else
                    {
                        byte commandId = featureDescriptorForFeatureWithName.GetCommandIdForFeatureValueWithIndex(featureValueIndex);
                        this.SetStandardFeaturesCommandId(commandId, featureDescriptorForFeatureWithName);
                        // The correction runs after the write, so the current value of the other
                        // cutoff is compared with the value just chosen.
                        if (featureDescriptorForFeatureWithName.Name == "Tsg.LowpassCutoffFrequency" || featureDescriptorForFeatureWithName.Name == "Tsg.HighpassCutoffFrequency")
                            this.PreventInvalidCutoffFrequencyCombinations(featureDescriptorForFeatureWithName, featureValueIndex);
                        if (!playMelody || this.OwnerHI == null)
                            return;
                        this.OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
                    }
                }
            }
        }
        /// <summary>
        /// Converts the value name to an index. It returns silently when the feature is hidden or
        /// the name is not among its values, so a corrective target missing from a descriptor
        /// changes nothing.
        /// </summary>
        public void SetCurrentFeatureValueForFeatureWithName(string featureName, string featureValueName, bool playMelody = true)
        {
            logger.Trace("{0}, {1}:SetCurrentFeatureValueForFeatureWithName FeatureName: {2} FeatureValueName: {3} PlayMelody: {4}", new object[5]
            {
        Side,
        Index,
        featureName,
        featureValueName,
        playMelody
            });
            FeatureDescriptor featureDescriptorForFeatureWithName = this.GetFeatureDescriptorForFeatureWithName(featureName);
            if (featureDescriptorForFeatureWithName == null)
                return;
            int featureValueIndex = featureDescriptorForFeatureWithName.GetIndexOfFeatureValueWithName(featureValueName);
            if (featureValueIndex == -1)
                return;
            this.SetCurrentFeatureValueToFeatureValueWithIndex(featureName, featureValueIndex, playMelody);
        }

        /// <summary>
        /// Builds a new list on each call, with the sound-enhancer names first, then the tinnitus
        /// names; a name present in both appears twice.
        /// </summary>
        private static List<string> CreateFeatureNamesAll()
        {
            List<string> stringList = new List<string>();
            foreach (string featureNamesSoundEnhancer in AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer)
                stringList.Add(featureNamesSoundEnhancer);
            foreach (string featureNamesTinnitusManager in AdvancedFeaturesGlobals.FeatureNamesTinnitusManager)
                stringList.Add(featureNamesTinnitusManager);
            return stringList;
        }

        /// <summary>
        /// A feature counts as changed only when both names resolve and differ. Hidden or
        /// unresolved features are skipped, not treated as changed.
        /// </summary>
        private bool AnyChangedFeaturesInFeatureSet(IReadOnlyList<string> featureNames)
        {
            foreach (string featureName in featureNames)
            {
                string valueNameForFeatureWithName = this.GetDefaultFeatureValueNameForFeatureWithName(featureName);
                string featureValueName = this.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                if (valueNameForFeatureWithName != null && featureValueName != null && featureValueName != valueNameForFeatureWithName)
                    return true;
            }
            return false;
        }

        public bool AnyChangedFeatures()
        {
            return this.AnyChangedFeaturesInFeatureSet(Program.CreateFeatureNamesAll());
        }

        public bool AnyChangedSoundEnhancerFeatures()
        {
            return this.AnyChangedFeaturesInFeatureSet(AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer);
        }

        public bool AnyChangedTinnitusManagerFeatures()
        {
            return this.AnyChangedFeaturesInFeatureSet(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager);
        }

        /// <summary>
        /// Restores each changed feature to its default without melodies, then plays at most one
        /// melody. The melody plays when a sound-enhancer feature changed, or when a tinnitus
        /// feature changed while TSG is on. Features are handled in list order, and a cutoff reset
        /// may trigger its pair correction before the later names are compared.
        /// </summary>
        private void ResetFeatureSet(IReadOnlyList<string> featureNames, bool playMelody)
        {
            bool soundEnhancerChanged = false;
            bool tinnitusChanged = false;
            foreach (string featureName in featureNames)
            {
                string valueNameForFeatureWithName = this.GetDefaultFeatureValueNameForFeatureWithName(featureName);
                string featureValueName = this.GetCurrentFeatureValueNameForFeatureWithName(featureName);
                if (valueNameForFeatureWithName != null && featureValueName != null && featureValueName != valueNameForFeatureWithName)
                {
                    soundEnhancerChanged |= AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer.Contains<string>(featureName);
                    tinnitusChanged |= AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains<string>(featureName);
                    this.SetCurrentFeatureValueForFeatureWithName(featureName, valueNameForFeatureWithName, false);
                }
            }
            bool resetNeedsMelody = soundEnhancerChanged || this.TSGEnabled && tinnitusChanged;
            if (!playMelody || !resetNeedsMelody || this.OwnerHI == null)
                return;
            this.OwnerHI.Melody = HearingInstrumentMelody.VolumeChange;
        }

        /// <summary>
        /// Resets every sound-enhancer and tinnitus feature through ResetFeatureSet.
        /// </summary>
        public void ResetAllFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetAllFeatures PlayMelody: {2}", new object[3]
            {
        Side,
        Index,
        playMelody
            });
            this.ResetFeatureSet(Program.CreateFeatureNamesAll(), playMelody);
        }
        public void ResetSoundEnhancerFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetSoundEnhancerFeatures PlayMelody: {2}", new object[3]
            {
        Side,
        Index,
        playMelody
            });
            this.ResetFeatureSet(AdvancedFeaturesGlobals.FeatureNamesSoundEnhancer, playMelody);
        }
        public void ResetTinnitusManagerFeatures(bool playMelody = true)
        {
            logger.Trace("{0}, {1}:ResetTinnitusManagerFeatures PlayMelody: {2}", new object[3]
            {
        Side,
        Index,
        playMelody
            });
            this.ResetFeatureSet(AdvancedFeaturesGlobals.FeatureNamesTinnitusManager, playMelody);
        }

        /// <summary>
        /// For manual programs only, reassigns the current values through the StandardFeatures
        /// setter with OngoingStandardFeaturesReapply set around the call. The default array sized
        /// like the current one is used only to skip the all-disabled case. standardFeatures must
        /// be non-null here.
        /// </summary>
        internal void ReapplyStandardFeatures()
        {
            logger.Trace("{0}, {1}:ReapplyStandardFeatures", new object[2]
            {
        Side,
        Index
            });
            if (IsManualProgram)
            {
                StandardFeatures defaultFeatures = Model.StandardFeatures.Default(standardFeatures.NbOfStandardFeatures);
                StandardFeatures currentFeatures = this.StandardFeatures;
                if (currentFeatures != defaultFeatures)
                {
                    OngoingStandardFeaturesReapply = true;
                    this.StandardFeatures = currentFeatures;
                    OngoingStandardFeaturesReapply = false;
                    return;
                }
                logger.Trace(" - Ignored (as all standard features are disabled)", Array.Empty<object>());
            }
            else
                logger.Trace(" - Ignored (as program is not a manual program)", Array.Empty<object>());
        }

        /// <summary>
        /// Both setters take effect only in demo mode. Otherwise, or with no owner, the call does
        /// nothing.
        /// </summary>
        public void SetCategory(ProgramCategory category)
        {
            if (OwnerHI != null && OwnerHI.DemoMode)
                Category = category;
        }

        public void SetIsAvailable(bool isAvailable)
        {
            if (OwnerHI != null && OwnerHI.DemoMode)
                IsAvailable = isAvailable;
        }

        /// <summary>
        /// Replaces the list reference itself, with no cache clearing or synthetic descriptor
        /// generation.
        /// </summary>
        public void SetFeatureDescriptors(List<FeatureDescriptor> featureDescriptorList)
        {
            featureDescriptors = featureDescriptorList;
        }

        /// <summary>
        /// Builds the defaults from raw BLE bytes. Unlike the DefaultStandardFeatures setter, it
        /// does not rebuild descriptors, clear caches or raise events.
        /// </summary>
        public void SetDefaultStandardFeatures(byte[] bleStandardFeatures)
        {
            defaultStandardFeatures = new StandardFeatures(new StandardFeaturesBLE(bleStandardFeatures));
        }

        /// <summary>
        /// Builds the current values from raw BLE bytes and assigns the field directly, so
        /// CurrentFeatureValuesChanged is not raised.
        /// </summary>
        public void SetStandardFeatures(byte[] bleStandardFeatures)
        {
            standardFeatures = new StandardFeatures(new StandardFeaturesBLE(bleStandardFeatures));
        }
    }
}
