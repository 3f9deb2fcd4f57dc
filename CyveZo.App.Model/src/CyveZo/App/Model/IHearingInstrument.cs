using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Collections.ObjectModel;
using CyveZo.App.Model.Accessories;
using System.ComponentModel;
using CyveZo.XPlatform.CommonDataFormatAPI.DataModels;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;


namespace CyveZo.App.Model
{
	/// <summary>
	/// One hearing instrument, one side of a hearing system. Property changes are raised through
	/// INotifyPropertyChanged.
	/// </summary>
	public interface IHearingInstrument : INotifyPropertyChanged
	{
		#region Notification delegates

		event ProgramChangeInitiated ProgramChangeInitiated;
		event ProgramChangeCompleted ProgramChangeCompleted;
		event ConnectionProgressChanged ConnectionProgressChanged;
		event BatteryLowMelodyPlayed BatteryLowMelodyPlayed;
        event ProgramCategoriesUpdated ProgramCategoriesUpdated;
        event EventHandler<RssiUpdatedEventArgs> RSSIUpdated;
        event EventHandler<StreamSourceAddedEventArgs> StreamSourceAdded;
        event EventHandler<AllStreamSourcesUpdatedEventArgs> AllStreamSourcesUpdated;
        /// <summary>
        /// Async hooks exposed as events. They mirror the async methods further down.
        /// </summary>
        event GetAllGainDataArrayAsync OnGetAllGainDataArrayAsync;
		event GetADLInfoAsync OnGetADLInfoAsync;
		event GetChallengeResponseAsync OnGetChallengeResponseAsync;
        event GetDeviceHistoryRecordAsync OnGetDeviceHistoryRecordAsync;
		event ApplyRemoteFineTuningPackageAsync OnApplyRemoteFineTuningPackageAsync;
		#endregion

		#region Properties

		// Static //

		string UUID { get; }
		/// <summary>
		/// Fixed for the instrument.
		/// </summary>
		HearingInstrumentSide Side { get; }
		HearingInstrumentState State { get; }
		bool InUse { get; }

		// Connecting //

		double ConnectingProgress { get; }

		RSSIInfo RSSI { get; }

		HearingInstrumentInfo Info { get; }

		/// <summary>
		/// BatteryLevel is a byte, so it is always between 0 and 255.
		/// </summary>
		byte BatteryLevel { get; }
		byte[] FittingData { get; }
		bool IsBatteryLevelLow { get; }
		bool IsBatteryFull { get; }
		bool BatteryChargingSupported { get; }
		HIBatteryChargingState BatteryChargingState { get; }
        bool InCharger { get; }
        bool BatteryInMaintenance { get; }

		HILLBondState LinkLayerBondState { get; }

		/// <summary>
		/// Program lists by kind, exposed read-only. StreamSources is observable so the UI can
		/// follow changes.
		/// </summary>
		IReadOnlyList<IProgram> AllPrograms { get; }
		IReadOnlyList<IProgram> ManualPrograms { get; }
		IReadOnlyList<IProgram> StreamingPrograms { get; }
		IReadOnlyList<IProgram> AutoPrograms { get; }
		IReadOnlyList<IProgram> StdFeaturesPrograms { get; }
		IReadOnlyList<IProgram> FittedPrograms { get; }
		ObservableCollection<StreamSource> StreamSources { get; }

		/// <summary>
		/// The program categories are settable, and setting them relates to
		/// ProgramCategoriesUpdated.
		/// </summary>
		ProgramCategory[] ProgramCategoryArray { get; set; }

		/// <summary>
		/// For the program being used with streamers. Used to play autoStream32 with previous config, followed by
		/// autoStream32 with target config.
		/// </summary>
		int CurrentStreamSourceSlotIndex { get; set; }

		/// <summary>
		/// include bonded spouse mic info, or other bonded accessories having the magic configs such that they can
		/// be removable as a streamer and can enable the touch feature.
		/// </summary>
		bool HasStreamerMixedIn { get; }

		/// <summary>
		/// Counts only fitted manual programs.
		/// </summary>
		byte NbOfFittedManualPrograms { get; }

		bool HasAutoDAIManualProgram { get; }

		IReadOnlyList<IProgram> FittedAutoPrograms { get; }


		/// <summary>
		/// AvailablesProgramsVersion below accompanies this list and lets callers tell the list has
		/// changed.
		/// </summary>
		IReadOnlyList<IProgram> AvailablePrograms { get; }

		/// <summary>
		/// Setting this starts a program change, and OngoingProgramChange tells whether one is in
		/// progress.
		/// </summary>
		ProgramIndex SelectedProgramIndex { get; set; }

		bool OngoingProgramChange { get; }

		uint AvailableProgramsVersion { get; }

		// STATIC //

		/// <summary>
		/// The LastFittedId of the HearingSystem that this HearingInstrument is part of. In sync across both HearingInstruments.
		/// </summary>
		ulong LastFittedId { get; set; }

		/// <summary>
		/// The defaults for microphone and device volume. The settable volumes follow below.
		/// </summary>
		Volume DefaultMicrophoneVolume { get; }

		Volume DefaultDeviceVolume { get; }

		/// <summary>
		/// Get/ Setting the same value as the CurrentMicrophoneVolume of the other side in a binaural HearingSystem (if StickyVolume is true)
		/// </summary>
		Volume MicrophoneVolume { get; set; }

		/// <summary>
		/// Get/ Setting the same value as the CurrentDeviceVolume of the other side in a binaural HearingSystem (if StickyVolume is true)
		/// </summary>
		Volume DeviceVolume { get; set; }

		/// <summary>
		/// Tells whether a device is present and whether it is connected.
		/// </summary>
		bool HasDevice { get; }

		bool IsDeviceConnected { get; }

		bool MixInSupported { get; }

		/// <summary>
		/// The current mix-in source, meaningful only when MixInSupported is true.
		/// </summary>
		HIMixInState MixInState { get; }

		/// <summary>
		/// LE mix-in HII --> App
		/// </summary>
		StreamStatusType StreamStatusType { get; set; }

		bool IsStreamingAudio { get; }

		bool IsRemoteControlPaired { get; }

		bool IsBTBPaired { get; }

		// DYNAMIC //

		bool SatisfyActivated { get; }
		/// <summary>
		/// Progress of the ongoing satisfy operation, paired with OngoingSatisfy.
		/// </summary>
		ushort SatisfyProgress { get; }
		bool OngoingSatisfy { get; }

		bool GainInfoEnabled { get; }

		/// <summary>
		/// Settable here, while SetGainInfo also lets the caller choose whether a melody plays.
		/// </summary>
		GainInfo GainInfo { get; set; }


		bool SealingStatus { get; }


		// FEATURE SET //

		// DYNAMIC //

		FactoryResetState FactoryResetState { get; set; }

		/// <summary>
		/// The supported features, filled by ReadSupportedFeatures.
		/// </summary>
		List<SupportedFeatures> SupportedHIFeatures { get; set; }


		// LED MELODY //

		HearingInstrumentMelody Melody { get; set; }

		/// <summary>
		/// Setting Led or Melody drives the instrument's LED or melody.
		/// </summary>
		HearingInstrumentLed Led { get; set; }


		bool IsRFTEnabled { get; }

		bool IsRFUEnabled { get; }


		/// <summary>
		/// Get/ Setting the same value as the last known location of the other side in a binaural HearingSystem
		/// </summary>
		Place LastKnownLocation { get; set; }

		/// <summary>
		/// Set while a group of changes is being applied together.
		/// </summary>
		bool IsBatchUpdating { get; set; }

		//Used by HII too:

		bool IsReceiverInEarSupported { get; set; }
		/// <summary>
		/// Raw bytes for the receiver-in-ear setting. IsReceiverInEarSupported tells whether it
		/// applies.
		/// </summary>
		byte[] ReceiverInEar { get; set; }

		//Used by HII too:

		byte[] AuracastOperation { get; set; }

		/// <summary>
		/// we need this to be a public property so that we can set it without setting it in hearing system
		/// This allows the installaitons appflag to set it during start and thus notify the tap feature.
		/// </summary>
		bool AnswerCallsTapFeatureAvailable { get; set; }

		/// <summary>
		/// we need this to be a public property so that we can set it without setting it in hearing system
		/// This allows the installaitons appflag to set it during start and thus notify the tap feature.
		/// </summary>
		bool ChangeProgramTapFeatureAvailable { get; set; }

		/// <summary>
		/// Enabled flags for the tap features. The matching Available flags above say whether each
		/// feature can be offered.
		/// </summary>
		bool AnswerCallsTapFeatureEnabled { get; set; }

		bool ChangeProgramTapFeatureEnabled { get; set; }

		/// <summary>
		/// Gets or sets the data for the patient consent signal
		/// </summary>
		byte[] PatientConsentData { get; set; }

		/// <summary>
		/// Gets or sets the name of the Patient
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Sets the data in the permanent storage of the HearingInstrument
		/// </summary>
		/// <param name="data">Data to be stored.</param>
		/// <param name="offset">Offset to indicate where to start writing. Default = 0</param>
		/// <returns></returns>
		Task SetStorageData(byte[] data, int offset = 0);

		/// <summary>
		/// Gets the data from the permanent storage of the HearingInstrument
		/// </summary>
		/// <param name="offset">Offset to indicate where to start reading. Default = 0</param>
		/// <returns></returns>
		Task<byte[]> GetStorageData(int offset = 0);

		/// <summary>
		/// Applies the state of Self Fitting assessment for the Hearing Instrument
		/// </summary>
		/// <param name="state">State of Self Fitting based on <see cref="HearingInstrumentSelfFittingState"/></param>
		/// <returns></returns>
		Task SetSelfFittingState(HearingInstrumentSelfFittingState state);
		
		/// <summary>
		/// Applies the factory reset for the Hearing Instrument
		/// </summary>
		/// <returns></returns>
		Task StartFactoryReset();

		#endregion

		#region Methods

		/// <summary>
		/// Returns the program at the given index.
		/// </summary>
		IProgram GetProgramForIndex(ProgramIndex programIndex);

		/// <summary>
		/// Get a snapshot of the selected program's current settings. Used when starting teh autostream effect.
		/// </summary>
		/// <returns>The selected program.</returns>
		IProgram SelectedProgram { get; }

		/// <summary>
		/// Checks whether the selected program still has its fitted values.
		/// </summary>
		bool IsSelectedProgramAtFittedValues();

		/// <summary>
		/// Resets the selected program to its fitted values, playing a melody unless false is
		/// passed.
		/// </summary>
		void ResetSelectedProgramToFittedValues(bool playMelody = true);

		uint[] GetNativeEnvironmentIdsArray();

		byte[] GetAllStdFeaturesArray();

		void SetGainInfo(GainInfo gainInfoParam, bool playMelody = true);

		/// <summary>
		/// persist chooses whether the id is also written to the instrument.
		/// </summary>
		void SetLastFittedId(ulong id, bool persist);

		Task<byte[]> GetAllGainDataArrayAsync();
		Task<ADLInfo> GetADLInfoAsync();

        Task<byte[]> GetChallengeResponseAsync(byte[] challenge);
        Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge);
        /// <summary>
        /// True while a device history record read is running.
        /// </summary>
        bool GettingDeviceHistoryRecord { get; }

		/// <summary>
		/// The preferred overload, which takes the whole package object.
		/// </summary>
		Task ApplyRemoteFineTuningPackageAsync(
            RemoteFineTuningPackageData remoteFineTuningPackageData,
			IProgress<double> progressObserver = null,
			CancellationToken? token = null);

		[Obsolete("Use Task ApplyRemoteFineTuningPackageAsync(RemoteFineTuningPackageData remoteFineTuningPackageData, IProgress<double> progressObserver = null, CancellationToken? token = null) instead.")]
		Task ApplyRemoteFineTuningPackageAsync(
			byte[] rftInitialAuthenticationPackage, 
			byte[] encryptedFittingBlock,
			IProgress<double> progressObserver = null, 
			CancellationToken? token = null);

		/// <summary>
		/// True while a fine-tuning package is being applied.
		/// </summary>
		bool ApplyingRemoteFineTuningPackage { get; }

		/// <summary>
		/// Saves all settings by default. Pass a mask to save fewer.
		/// </summary>
		HearingInstrumentSnapshot CreateSnapshot(SnapshotContents settingMask = SnapshotContents.All);

		Task ApplySnapshot(HearingInstrumentSnapshot snapshot);

		Task ReadSupportedFeatures();

		Task<bool> ReadStickyVolume();

		Task SetStickyVolume(bool enabled);

		Task PersistLastFittedID();

		Task PersistGains();

		Task PersistFeatures();

		Task SetDeviceName(string username);

		Task<string> GetDeviceName();

        Task<IInsituApplication> StartInSitu();

        /// <summary>
        /// Streaming starts from a stream source slot index.
        /// </summary>
        Task StartStream(int slotIndex);
        Task StopStream();

        /// <summary>
        /// Auto-streaming is read and written per program index.
        /// </summary>
        Task<bool> GetAutoStreamEnabled(int programIndex);
        Task SetAutoStreamEnabled(int programIndex, bool autoStreamEnabled);

        /// <summary>
        /// The result tells whether the streamer was removed.
        /// </summary>
        Task<bool> RemoveBondedStreamer(StreamSource streamSource);

        void UpdateStreamSources();

		#endregion
    }
}
