/*
 * Declares the hearing system contract: a set of instruments reachable as a list or by side, with
 * queries over pairing, connection, charging, battery and feature state. It also covers program
 * and gain operations applied across the system, plus snapshot and persistence tasks. Alongside it
 * are the configuration, battery-setup and supported-status enums and the delegates for
 * configuration and fitting changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// Only six distinct values exist, from None = 0 to Single = 5. Every alias below maps onto
    /// None, MonauralLeft, MonauralRight or Binaural, so Stereo or Bilateral compare equal to
    /// Binaural, and which name ToString gives for a shared value is not fixed.
    /// </summary>
    public enum HearingSystemConfiguration
    {
        None,
        MonauralLeft,
        MonauralRight,
        Binaural,
        BAA,
        Single,
        NotAssigned = None,
        NotDefined = None,
        BiMultiChannel = Binaural,
        Bilateral = Binaural,
        BilateralFirmPaired = Binaural,
        BinauralHearingInstruments = Binaural,
        Both = Binaural,
        Both_Bonded = Binaural,
        Both_Dual = Binaural,
        Dual = Binaural,
        HIL = MonauralLeft,
        HILandHIR = Binaural,
        HIR = MonauralRight,
        Internal_Binaural = Binaural,
        Left = MonauralLeft,
        LeftFirmPaired = MonauralLeft,
        LeftHIOnly = MonauralLeft,
        LeftOnly = MonauralLeft,
        NotPaired = None,
        OnlyLeft = MonauralLeft,
        OnlyRight = MonauralRight,
        Pair = Binaural,
        Paired = Binaural,
        Right = MonauralRight,
        RightFirmPaired = MonauralRight,
        RightOnly = MonauralRight,
        Simultaneous = Binaural,
        SingleLeft = MonauralLeft,
        SingleRight = MonauralRight,
        Stereo = Binaural,
        Unconfigured = None,
        Undefined = None,
        Unknown = None,
        Unspecified = None,
        Unpaired = None,
        OneHiLeft = MonauralLeft,
        OneHiRight = MonauralRight,
        LeftAndRight = Binaural,
        BTELeft = MonauralLeft,
        BTERight = MonauralRight,
        BTEStereo = Binaural
    }

    [Flags]
    public enum HearingSystemBatterySetup
    {
        /// <summary>
        /// Zero is the empty flag set, so HasFlag(NoBatteries) is true for every value.
        /// </summary>
        NoBatteries = 0,
        RechargeableOnly = 1,
        NonRechargeableOnly = 2,
        /// <summary>
        /// MixedBatteryTypes is the union of the two single-type flags, 1 | 2 = 3, so
        /// HasFlag(RechargeableOnly) is also true for a mixed setup.
        /// </summary>
        MixedBatteryTypes = 3
    }

    public enum HearingSystemSupportedStatus
    {
        Undecided,
        Supported,
        OnlySupportedByOtherApp,
        NotSupported,
        Demo,
        SupportedButNotFitIos,
        /// <summary>
        /// UnSupported is an alias sharing NotSupported's value, 3.
        /// </summary>
        UnSupported = NotSupported
    }

    /// <summary>
    /// Handlers receive only the new configuration, not the previous one.
    /// </summary>
    public delegate void HearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration);
    public delegate void HearingSystemFittingChanged();

    public interface IHearingSystem : INotifyPropertyChanged
    {
        event HearingSystemConfigurationChanged HearingSystemConfigurationChanged;
        event HearingSystemFittingChanged HearingSystemFittingChanged;

        IReadOnlyList<IHearingInstrument> HearingInstruments { get; }

        IHearingInstrument HILeft { get; }

        IHearingInstrument HIRight { get; }

        void ForgetHearingSystemConfiguration();

        /// <summary>
        /// Gets the hearing system configuration for the whole hearing system.
        /// </summary>
        HearingSystemConfiguration GetHearingSystemConfiguration();

        IHearingInstrument GetHearingInstrumentForSide(HearingInstrumentSide side);

        // Get the HI with a given HIID (null if not found)
        IHearingInstrument GetHearingInstrumentWithHIID(byte[] hiid);

        bool AnyPairedHearingInstruments();

        bool AnyConnectedHearingInstruments();

        bool AnyConnectingHearingInstruments();

        bool IsHIsCharging();

        bool IsAnyHIsCharging();

        bool HearingSystemFullyConnected();

        /// <summary>
        /// Paired and connected lookups come in single-instrument and list forms.
        /// </summary>
        IHearingInstrument GetPairedHearingInstrument();
        IReadOnlyList<IHearingInstrument> GetPairedHearingInstruments();

        IHearingInstrument GetConnectedHearingInstrument();
        IReadOnlyList<IHearingInstrument> GetConnectedHearingInstruments();

        IHearingInstrument GetHearingInstrumentWithBestAvailableState();

        HearingSystemBatterySetup GetHearingSystemBatterySetup();

        bool AnyConnectedDevices();

        bool AnyConnectivityIssues();

        bool AnyEmptyBatteries();

        bool AnyLowBatteries();

        bool AnyInstrumentsOTC();

        void SetSelectedProgramIndex(ProgramIndex programIndex, bool forceProgramChange = false);

        void SetProgramName(string name, ProgramIndex programIndex);

        bool IsGainInfoMisaligned();

        void AlignGainInfo();

        void PlayMelody(HearingInstrumentMelody melody, bool limitToOneSide);

        bool AnyEnabledFeaturesForStdFeaturesPrograms();

        bool AnyEnabledSoundEnhancerFeaturesForStdFeaturesPrograms();

        bool AnyEnabledHighLevelSoundEnhancerFeaturesForStdFeaturesPrograms();

        bool AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms();

        bool AnyEnabledHighLevelTinnitusManagerFeaturesForStdFeaturesPrograms();

        bool IsFeatureEnabledForAnyStdFeaturesPrograms(string featureName);

        /// <summary>
        /// ApplySnapshot, PersistGains and PersistFeatures have system-level forms here and
        /// per-instrument forms on IHearingInstrument.
        /// </summary>
        Task ApplySnapshot(HearingInstrumentSnapshot snapshot);

        Task PersistGains();

        Task PersistFeatures();
    }
}
