/*
 * Models a hearing system made of hearing instruments, which can be reached as a read-only list,
 * as Left and Right, by HearingInstrumentSide or by a HIID byte array. Besides property change
 * notification, it raises configuration change and fitting change events. Boolean queries cover
 * pairing, connection, charging, batteries, OTC instruments, enabled features in standard-feature
 * programs and feature support. Other members select and rename programs, align gain info, play
 * melodies, apply snapshots, and persist gains and features.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CyveZo.App.HI;

namespace CyveZo.App.Model
{
    public interface IHearingSystem : INotifyPropertyChanged
    {
        event HearingSystemConfigurationChanged HearingSystemConfigurationChanged;

        event HearingSystemFittingChanged HearingSystemFittingChanged;

        IReadOnlyList<IHearingInstrument> Instruments
        {
            get;
        }

        IHearingInstrument Left
        {
            get;
        }

        IHearingInstrument Right
        {
            get;
        }

        void ForgetHearingSystemConfiguration();

        HearingSystemConfiguration Configuration
        {
            get;
        }

        IHearingInstrument InstrumentForSide(HearingInstrumentSide side);

        IHearingInstrument InstrumentWithHIID(byte[] hiid);

        bool AnyPairedHearingInstruments();

        bool AnyConnectingHearingInstruments();

        bool AnyConnectedHearingInstruments();

        bool IsHIsCharging();

        bool IsAnyHIsCharging();

        bool HearingSystemFullyConnected();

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

        /// <summary>
        /// forceProgramChange is optional and defaults to false, so a call that passes only a
        /// ProgramIndex leaves it off.
        /// </summary>
        void SelectedProgramIndex(ProgramIndex programIndex, bool forceProgramChange = false);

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
        /// Both support checks take a SupportedFeatures value, while
        /// IsFeatureEnabledForAnyStdFeaturesPrograms takes the feature name as a string.
        /// </summary>
        bool IsFeatureSupportedByBothInstruments(SupportedFeatures feature);

        bool IsFeatureSupportedByAnyInstrument(SupportedFeatures feature);

        /// <summary>
        /// ApplySnapshot, PersistGains and PersistFeatures return a Task, so a caller sees their
        /// completion or failure only by awaiting it.
        /// </summary>
        Task ApplySnapshot(HearingInstrumentSnapshot snapshot);

        Task PersistGains();

        Task PersistFeatures();
    }
}
