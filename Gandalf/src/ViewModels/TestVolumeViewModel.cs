/*
 * Presents the left and right hearing instruments to a bound view: their connection state,
 * microphone and device volume, selected program and firmware update progress. It also turns view
 * commands into writes on those instruments. The constructor attaches to the hearing model's
 * current hearing system, caching both instruments and subscribing to their property changes and
 * to those of each of their programs. Those events are then translated into change notifications
 * for the derived properties below. When the model swaps hearing systems, the handler stops RSSI
 * subscriptions, detaches from the old system, attaches to the new one and restarts RSSI, in that
 * order. A firmware update fetches update data either from the cloud agent or from an embedded
 * JSON resource, then applies it to the left instrument while a progress observer drives the
 * progress properties.
 */
namespace Gandalf.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Reflection;
    using System.ComponentModel;
    using System.IO;

    using MvvmCross.Core.ViewModels;
    using Newtonsoft.Json;

    using global::Common;
    using Model;
    using Persistence;
    using BLE.HI;
    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using Resources;
    using CyveZo.XPlatform.CloudAgentMobile;
    using CyveZo.XPlatform.CloudAgentMobile.Models;
    using CyveZo.XPlatform.CommonDataFormatAPI;
    using CyveZo.XPlatform.CommonDataFormatAPI.Models;
	using CyveZo.XPlatform.Helpers;

	public class TestVolumeViewModel : MvxViewModel
	{
		/// <summary>
		/// User-setting keys under which the cloud registration ID and the last remote firmware
		/// update ID survive between runs.
		/// </summary>
		private const string DeviceIdSettingKey = "test.volume.viewmodel.device.id";
		private const string RFUIdSettingKey = "test.volume.viewmodel.rfu.id";

		private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<TestVolumeViewModel>();

		/// <summary>
		/// Set only by the constructor; the persistence manager stores the registration and update
		/// IDs.
		/// </summary>
		private IPersistenceManager persistenceManager;
		private IHearingModel hearingModel;
		/// <summary>
		/// Replaced on each hearing-system swap, together with hiLeft and hiRight, which are cached
		/// from it in AttachToHearingSystem.
		/// </summary>
		private IHearingSystem hearingSystem;
		private IHearingInstrument hiLeft;
		private IHearingInstrument hiRight;
		private IFirmwareUpdateManager firmwareUpdateManager;
		/// <summary>
		/// Non-null only while UpdateFirmware is applying an update; the progress properties fall
		/// back to idle values when it is null.
		/// </summary>
		private FirmwareUpdateProgressObserver firmwareUpdateProgressObserver;
		/// <summary>
		/// Loaded from settings in UpdateFirmware, overwritten by RegisterMobileDevice, and passed
		/// to the consent and update-status cloud calls.
		/// </summary>
		private string deviceID;
		/// <summary>
		/// Set from settings in UpdateFirmware and again in GetFirmwareUpdateData;
		/// UpdateRfuStatusAsync reports against whatever value it holds.
		/// </summary>
		private string rfuId;
		/// <summary>
		/// Language sent with device registration and with both consent calls.
		/// </summary>
		private const string language = "EN-US";

		/// <summary>
		/// All commands are created once in the constructor, and each wraps the handler of the same
		/// name below.
		/// </summary>
		public MvxCommand OnDemoModeSwitchToggleCommand { get; private set; }

		public MvxCommand OnResetMicrophoneVolumeCommand { get; private set; }

		public MvxCommand OnResetDeviceVolumeCommand { get; private set; }

		public MvxCommand<HearingInstrumentSide> OnToggleMuteMicrophoneVolumeCommand { get; private set; }

		public MvxCommand<HearingInstrumentSide> OnToggleMuteDeviceVolumeCommand { get; private set; }

		public MvxCommand<float> OnCurrentMicrophoneLeftVolumeSliderChangedCommand { get; private set; }

		public MvxCommand<float> OnCurrentMicrophoneRightVolumeSliderChangedCommand { get; private set; }

		public MvxCommand<float> OnCurrentDeviceLeftVolumeSliderChangedCommand { get; private set; }

		public MvxCommand<float> OnCurrentDeviceRightVolumeSliderChangedCommand { get; private set; }

		public MvxCommand OnResetToFittedValuesCommand { get; private set; }

		public MvxCommand<int> OnSelectedProgramChangedCommand { get; private set; }

		public MvxCommand OnFirmwareUpdateCommand { get; private set; }

		public bool DemoMode
		{
			get
			{
				return hearingModel.DemoMode;
			}
		}

		public byte MinAttenuation
		{
			get
			{
				return 1;
			}
		}

		public byte MaxAttenuation
		{
			get
			{
				return HearingGlobals.MaxAttenuation;
			}
		}

        /// <summary>
        /// Returns the cached instrument; it is re-raised on each relevant instrument change so
        /// that bindings into its nested values are re-read.
        /// </summary>
        public IHearingInstrument Left
		{
			get
			{
				return hiLeft;
			}
		}

        public IHearingInstrument Right
		{
			get
			{
				return hiRight;
			}
		}

		public bool AnyConnectedHIs
		{
			get
			{
				return hearingSystem.AnyConnectedHearingInstruments();
			}
		}

		public bool ConnectingLeft
		{
			get
			{
				return hearingSystem.HILeft.State == HearingInstrumentState.Connecting;
			}
		}

		public bool ConnectingRight
		{
			get
			{
				return hearingSystem.HIRight.State == HearingInstrumentState.Connecting;
			}
		}

		public bool ConnectedLeft
		{
			get
			{
                return hearingSystem.HILeft.State == HearingInstrumentState.Connected;
			}
		}

		public bool ConnectedRight
		{
			get
			{
                return hearingSystem.HIRight.State == HearingInstrumentState.Connected;
			}
		}

		/// <summary>
		/// True when at least one instrument is connected and either side's microphone volume
		/// differs from its default; both sides are compared whichever one is connected.
		/// </summary>
		public bool ResetMicrophoneVolumeAllowed
		{
			get
			{
				return AnyConnectedHIs &&
					((hiLeft.MicrophoneVolume != hiLeft.DefaultMicrophoneVolume) ||
					(hiRight.MicrophoneVolume != hiRight.DefaultMicrophoneVolume));
			}
		}

		/// <summary>
		/// Only a Connected, unmuted instrument can be adjusted; Connecting and Disconnected both
		/// give false.
		/// </summary>
		private bool MicrophoneVolumeAdjustmentAllowed(IHearingInstrument hearingInstrument) {
			if (hearingInstrument.State == HearingInstrumentState.Connected) {
				return !hearingInstrument.MicrophoneVolume.Muted;
			} else {
				return false;
			}
		}

		public bool MicrophoneVolumeAdjustmentAllowedLeft
		{
			get
			{
				return MicrophoneVolumeAdjustmentAllowed(Left);
			}
		}

		public bool MicrophoneVolumeAdjustmentAllowedRight
		{
			get
			{
				return MicrophoneVolumeAdjustmentAllowed(Right);
			}
		}

		public bool AnyConnectedDevices
		{
			get
			{
				return hearingSystem.AnyConnectedDevices();
			}
		}

		public bool ResetDeviceVolumeAllowed
		{
			get
			{
				return AnyConnectedHIs &&
					((hiLeft.DeviceVolume != hiLeft.DefaultDeviceVolume) ||
					(hiRight.DeviceVolume != hiRight.DefaultDeviceVolume));
			}
		}

		/// <summary>
		/// Gated by IsDeviceConnected rather than by the instrument's own connection state.
		/// </summary>
		private bool DeviceVolumeAdjustmentAllowed(IHearingInstrument hearingInstrument)
		{
			if (hearingInstrument.IsDeviceConnected)
			{
				return !hearingInstrument.DeviceVolume.Muted;
			}
			else
			{
				return false;
			}
		}

		public bool DeviceVolumeAdjustmentAllowedLeft
		{
			get
			{
				return DeviceVolumeAdjustmentAllowed(this.Left);
			}
		}

		public bool DeviceVolumeAdjustmentAllowedRight
		{
			get
			{
				return DeviceVolumeAdjustmentAllowed(this.Right);
			}
		}

		/// <summary>
		/// False unless the system is fully connected and, in binaural configuration, both sides
		/// are on the same program. It is then true when at least one connected instrument's
		/// microphone volume, device volume or selected program differs from its fitted value.
		/// Example: both sides connected on the same program and the left microphone volume raised
		/// gives true.
		/// </summary>
		public bool ResetToFittedValuesAllowed
		{
			get
			{
				bool connectedHisAreFitted = true;
				if (!hearingSystem.HearingSystemFullyConnected())
                {
                    return false;
                }

				if (hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural)
				{
					if (hiLeft.SelectedProgramIndex != hiRight.SelectedProgramIndex)
					{
						return false;
					}
				}

				foreach (IHearingInstrument hearingInstrument in hearingSystem.GetConnectedHearingInstruments())
				{
					if ((hearingInstrument.MicrophoneVolume != hearingInstrument.DefaultMicrophoneVolume) || 
						(hearingInstrument.DeviceVolume != hearingInstrument.DefaultDeviceVolume))
					{
						connectedHisAreFitted = false;
					}
					if (!hearingInstrument.IsSelectedProgramAtFittedValues())
					{
						connectedHisAreFitted = false;
					}
				}

				return !connectedHisAreFitted;
			}
		}

		public bool ProgramSelectionAllowed
		{
			get
			{
				return AnyConnectedHIs;
			}
		}

		/// <summary>
		/// Maps the instrument's ProgramIndex to a picker position: 0 to 3 stay unchanged and 4 and
		/// above drop by 2, so ProgramIndex 6 becomes 4. It returns -1 when nothing is paired, when
		/// two paired instruments are on different programs, or when the selected program is an
		/// auto program. OnSelectedProgramChanged applies the inverse mapping.
		/// </summary>
		public int SelectedProgramIndexUnified
		{
			get
			{
                if (hearingSystem.AnyPairedHearingInstruments())
				{
                    if (hearingSystem.GetPairedHearingInstruments().Count == 2)
                    {
                        if (hiLeft.SelectedProgramIndex != hiRight.SelectedProgramIndex)
                            return -1;
                    }

					// Either paired instrument gives the same answer here, because differing
					// selections have already returned -1.
					IHearingInstrument hi = hearingSystem.GetPairedHearingInstrument();
					ProgramIndex programIndex = hi.SelectedProgramIndex;
					if (hi.GetSelectedProgram().IsAutoProgram)
					{
						return -1;
					}
					else if ((int)programIndex < 4)
					{
						return (int)programIndex;
					}
					else
					{
						return (int)programIndex - 2;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Each per-side program property reads the program currently selected on that instrument,
		/// so all of them change whenever SelectedProgramIndex changes.
		/// </summary>
		private static uint ProgramEnvironmentId(IHearingInstrument hearingInstrument)
		{
			return hearingInstrument.GetProgramForIndex(hearingInstrument.SelectedProgramIndex).UnifiedEnvironmentId;
		}
		public uint ProgramEnvironmentIdLeft
		{
			get
			{
				return ProgramEnvironmentId(this.Left);
			}
		}
		public uint ProgramEnvironmentIdRight
		{
			get
			{
				return ProgramEnvironmentId(this.Right);
			}
		}

		public byte ProgramInputMode(IHearingInstrument hearingInstrument)
		{
			return (byte)hearingInstrument.GetProgramForIndex(hearingInstrument.SelectedProgramIndex).InputMode;
		}


		public byte ProgramInputModeLeft
		{
			get
			{
				return ProgramInputMode(this.Left);
			}
		}

		public byte ProgramInputModeRight
		{
			get
			{
				return ProgramInputMode(this.Right);
			}
		}

		private static string ProgramName(IHearingInstrument hearingInstrument)
		{
			return hearingInstrument.GetProgramForIndex(hearingInstrument.SelectedProgramIndex).Name;
		}

		public string ProgramNameLeft
		{
			get
			{
				return ProgramName(this.Left);
			}
		}

		public string ProgramNameRight
		{
			get
			{
				return ProgramName(this.Right);
			}
		}

		private static byte ProgramCategory(IHearingInstrument hearingInstrument)
		{
			return (byte)hearingInstrument.GetProgramForIndex(hearingInstrument.SelectedProgramIndex).Category;
		}

		public byte ProgramCategoryLeft
		{
			get
			{
				return ProgramCategory(this.Left);
			}
		}

		public byte ProgramCategoryRight
		{
			get
			{
				return ProgramCategory(this.Right);
			}
		}

		/// <summary>
		/// Requires demo mode off, a binaural or left-only configuration, a left instrument that is
		/// Disconnected or Connected (never Connecting), and no update in progress. UpdateFirmware
		/// checks the same conditions again, so the two must be kept in step.
		/// </summary>
		public bool FirmwareUpdateAllowed
		{
			get
			{
				if (!hearingModel.DemoMode)
				{
					if (hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural
						|| hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.LeftHIOnly)
					{
						if (hearingSystem.HILeft.State == HearingInstrumentState.Disconnected || hearingSystem.HILeft.State == HearingInstrumentState.Connected)
						{
							if (!OngoingFirmwareUpdate)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		public bool OngoingFirmwareUpdate
		{
			get
			{
				return firmwareUpdateManager.OngoingFirmwareUpdate();
			}
		}

		/// <summary>
		/// Subscribes to both instruments and to every program of each, then raises all properties
		/// so that bindings refresh. RSSI is not subscribed here; callers do that afterwards
		/// through StartSubscriptions.
		/// </summary>
		void AttachToHearingSystem(IHearingSystem newHearingSystem)
		{
			hearingSystem = newHearingSystem;

			hiLeft = hearingSystem.HILeft;
			hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
			foreach (var program in hiLeft.AllPrograms)
			{
				program.PropertyChanged += ProgramPropertyChanged;
			}

			hiRight = hearingSystem.HIRight;
			hiRight.PropertyChanged += HearingInstrumentPropertyChanged;
			foreach (var program in hiRight.AllPrograms)
			{
				program.PropertyChanged += ProgramPropertyChanged;
			}
			RaiseAllPropertiesChanged();
		}

		/// <summary>
		/// Must receive the same system that was attached, otherwise its instruments and programs
		/// keep calling into this view model.
		/// </summary>
		void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
		{
			oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
			foreach (var program in oldHearingSystem.HILeft.AllPrograms)
			{
				program.PropertyChanged -= ProgramPropertyChanged;
			}

			oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
			foreach (var program in oldHearingSystem.HIRight.AllPrograms)
			{
				program.PropertyChanged -= ProgramPropertyChanged;
			}
		}

		/// <summary>
		/// Works on the cached hiLeft and hiRight, so it must run after AttachToHearingSystem.
		/// StopSubscriptions must run before those fields are replaced, or the RSSI handlers stay
		/// on the old instruments.
		/// </summary>
		void StartSubscriptions()
		{
			hiLeft.RSSIUpdated += OnRSSIUpdate;
			hiRight.RSSIUpdated += OnRSSIUpdate;
		}

		void StopSubscriptions()
		{
			hiLeft.RSSIUpdated -= OnRSSIUpdate;
			hiRight.RSSIUpdated -= OnRSSIUpdate;
		}

		/// <summary>
		/// Starts RSSI updates and refreshes the reset state, since program-level changes handled
		/// in ProgramPropertyChanged never raise ResetToFittedValuesAllowed.
		/// </summary>
		public void BecomeActive()
		{
			StartSubscriptions();
			RaisePropertyChanged(() => ResetToFittedValuesAllowed);
		}

		public void BecomeInactive()
		{
			StopSubscriptions();
		}

		/// <summary>
		/// The initial attach does not start RSSI subscriptions; they begin only with BecomeActive.
		/// </summary>
		public TestVolumeViewModel(IHearingModel hearingModel, IPersistenceManager persistenceManager, IFirmwareUpdateManager firmwareUpdateManager)
		{
			this.hearingModel = hearingModel;
			this.persistenceManager = persistenceManager;
			this.firmwareUpdateManager = firmwareUpdateManager;

			OnDemoModeSwitchToggleCommand = new MvxCommand(OnDemoModeSwitchToggle);
			OnResetMicrophoneVolumeCommand = new MvxCommand(OnResetMicrophoneVolume);
			OnResetDeviceVolumeCommand = new MvxCommand(OnResetDeviceVolume);
			OnToggleMuteMicrophoneVolumeCommand = new MvxCommand<HearingInstrumentSide>(OnToggleMuteMicrophoneVolume);
			OnToggleMuteDeviceVolumeCommand = new MvxCommand<HearingInstrumentSide>(OnToggleMuteDeviceVolume);
			OnCurrentMicrophoneLeftVolumeSliderChangedCommand = new MvxCommand<float>(OnCurrentMicrophoneLeftVolumeSliderChanged);
			OnCurrentMicrophoneRightVolumeSliderChangedCommand = new MvxCommand<float>(OnCurrentMicrophoneRightVolumeSliderChanged);
			OnCurrentDeviceLeftVolumeSliderChangedCommand = new MvxCommand<float>(OnCurrentDeviceLeftVolumeSliderChanged);
			OnCurrentDeviceRightVolumeSliderChangedCommand = new MvxCommand<float>(OnCurrentDeviceRightVolumeSliderChanged);
			OnResetToFittedValuesCommand = new MvxCommand(OnResetToFittedValues);
			OnSelectedProgramChangedCommand = new MvxCommand<int>(OnSelectedProgramChanged);
			// The command runs the asynchronous update without the command itself awaiting its
			// completion.
			OnFirmwareUpdateCommand = new MvxCommand(async () => await OnFirmwareUpdate());

			hearingModel.PropertyChanged += HearingModelPropertyChanged;

			// The order matters: RSSI handlers come off the old instruments while hiLeft and
			// hiRight still point at them, and go onto the new ones only after they are cached.
			hearingModel.CurrentHearingSystemChanged += (oldHearingSystem, newHearingSystem) =>
			{
				StopSubscriptions();
				DetachFromHearingSystem(oldHearingSystem);
				AttachToHearingSystem(newHearingSystem);
				StartSubscriptions();
			};
			AttachToHearingSystem(hearingModel.CurrentHearingSystem);
		}

		~TestVolumeViewModel()
		{
			StopSubscriptions();
			DetachFromHearingSystem(hearingSystem);
		}

		/// <summary>
		/// Both DemoMode and FirmwareUpdateAllowed read the model's demo flag, so both are raised.
		/// </summary>
		void HearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == PropertyUtility.GetPropertyName(() => hearingModel.DemoMode))
			{
				RaisePropertyChanged(() => DemoMode);
				RaisePropertyChanged(() => FirmwareUpdateAllowed);
			}
		}

		/// <summary>
		/// Reacts only to the listed instrument properties, and picks the left or right set of
		/// side-specific properties by the sender's side. Shared properties such as
		/// ResetToFittedValuesAllowed, SelectedProgramIndexUnified and FirmwareUpdateAllowed are
		/// raised for both sides. OnSelectedProgramChanged also calls this directly with a
		/// synthetic SelectedProgramIndex change.
		/// </summary>
		void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IHearingInstrument hi = sender as IHearingInstrument;

			if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.ConnectingProgress) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryLevel) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.MicrophoneVolume) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.DeviceVolume) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsDeviceConnected) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.GainInfo) ||
				e.PropertyName == PropertyUtility.GetPropertyName(() => hi.SelectedProgramIndex))
			{
				if (hi.Side == HearingInstrumentSide.Left) {
					RaisePropertyChanged(() => Left);
					RaisePropertyChanged(() => AnyConnectedHIs);
					RaisePropertyChanged(() => ConnectingLeft);
					RaisePropertyChanged(() => ConnectedLeft);
					RaisePropertyChanged(() => AnyConnectedHIs);
					RaisePropertyChanged(() => ResetMicrophoneVolumeAllowed);
					RaisePropertyChanged(() => MicrophoneVolumeAdjustmentAllowedLeft);
					RaisePropertyChanged(() => AnyConnectedDevices);
					RaisePropertyChanged(() => ResetDeviceVolumeAllowed);
					RaisePropertyChanged(() => DeviceVolumeAdjustmentAllowedLeft);
					RaisePropertyChanged(() => ResetToFittedValuesAllowed);
					RaisePropertyChanged(() => ProgramSelectionAllowed);
					RaisePropertyChanged(() => SelectedProgramIndexUnified);
					RaisePropertyChanged(() => ProgramEnvironmentIdLeft);
					RaisePropertyChanged(() => ProgramInputModeLeft);
					RaisePropertyChanged(() => ProgramNameLeft);
					RaisePropertyChanged(() => ProgramCategoryLeft);
					RaisePropertyChanged(() => FirmwareUpdateAllowed);
				} else {
					RaisePropertyChanged(() => Right);
					RaisePropertyChanged(() => AnyConnectedHIs);
					RaisePropertyChanged(() => ConnectingRight);
					RaisePropertyChanged(() => ConnectedRight);
					RaisePropertyChanged(() => ResetMicrophoneVolumeAllowed);
					RaisePropertyChanged(() => MicrophoneVolumeAdjustmentAllowedRight);
					RaisePropertyChanged(() => AnyConnectedDevices);
					RaisePropertyChanged(() => ResetDeviceVolumeAllowed);
					RaisePropertyChanged(() => DeviceVolumeAdjustmentAllowedRight);
					RaisePropertyChanged(() => ResetToFittedValuesAllowed);
					RaisePropertyChanged(() => ProgramSelectionAllowed);
					RaisePropertyChanged(() => SelectedProgramIndexUnified);
					RaisePropertyChanged(() => ProgramEnvironmentIdRight);
					RaisePropertyChanged(() => ProgramInputModeRight);
					RaisePropertyChanged(() => ProgramNameRight);
					RaisePropertyChanged(() => ProgramCategoryRight);
					RaisePropertyChanged(() => FirmwareUpdateAllowed);
				}
			}
		}

		/// <summary>
		/// Programs from both instruments share this handler and the sender's side is not checked,
		/// so each change raises the left and the right variant of the affected property.
		/// </summary>
		void ProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IProgram program = sender as IProgram;
			if (e.PropertyName == PropertyUtility.GetPropertyName(() => program.UnifiedEnvironmentId))
			{
				RaisePropertyChanged(() => ProgramEnvironmentIdLeft);
				RaisePropertyChanged(() => ProgramEnvironmentIdRight);
			}
			else if (e.PropertyName == PropertyUtility.GetPropertyName(() => program.InputMode))
			{
				RaisePropertyChanged(() => ProgramInputModeLeft);
				RaisePropertyChanged(() => ProgramInputModeRight);
			}
			else if (e.PropertyName == PropertyUtility.GetPropertyName(() => program.Name))
			{
				RaisePropertyChanged(() => ProgramNameLeft);
				RaisePropertyChanged(() => ProgramNameRight);
			}
			else if (e.PropertyName == PropertyUtility.GetPropertyName(() => program.Category))
			{
				RaisePropertyChanged(() => ProgramCategoryLeft);
				RaisePropertyChanged(() => ProgramCategoryRight);
			}
		}

        /// <summary>
        /// Written only by OnRSSIUpdate, which fires only between StartSubscriptions and
        /// StopSubscriptions.
        /// </summary>
        public RSSIInfo RSSILeft { get; set; }
		public RSSIInfo RSSIRight { get; set; }

		void OnRSSIUpdate(object sender, RSSIUpdatedEventArgs e)
		{
			IHearingInstrument hi = sender as IHearingInstrument;
			logger.Trace($"RSSI Updated({hi.Side}): {e.RSSIInfo}");
			if (hi.Side == HearingInstrumentSide.Left)
			{
				this.RSSILeft = e.RSSIInfo;
				RaisePropertyChanged(() => RSSILeft);
			}
			else
			{
				this.RSSIRight = e.RSSIInfo;
				RaisePropertyChanged(() => RSSIRight);
			}
		}

		/// <summary>
		/// The new flag comes back through HearingModelPropertyChanged, which raises DemoMode.
		/// </summary>
		void OnDemoModeSwitchToggle()
		{
			hearingModel.DemoMode = !hearingModel.DemoMode;
		}

		/// <summary>
		/// Resets every paired instrument, whereas OnResetToFittedValues touches only connected
		/// ones.
		/// </summary>
		void OnResetMicrophoneVolume()
		{
			foreach (IHearingInstrument hi in hearingSystem.GetPairedHearingInstruments())
			{
				hi.MicrophoneVolume = hi.DefaultMicrophoneVolume;
			}
		}

		void OnResetDeviceVolume()
		{
			foreach (IHearingInstrument hi in hearingSystem.GetPairedHearingInstruments())
			{
				hi.DeviceVolume = hi.DefaultDeviceVolume;
			}
		}

		void OnToggleMuteMicrophoneVolume(HearingInstrumentSide hearingSide)
		{
			// The whole Volume is read, its Muted flag flipped and the value written back, so the
			// instrument's setter runs with CurrentVolume unchanged.
			IHearingInstrument hearingInstrument = (hearingSide == HearingInstrumentSide.Left) ? hiLeft : hiRight;
			Volume volume = hearingInstrument.MicrophoneVolume;
			volume.Muted = !volume.Muted;
			hearingInstrument.MicrophoneVolume = volume;
		}

		void OnToggleMuteDeviceVolume(HearingInstrumentSide hearingSide)
		{
			IHearingInstrument hearingInstrument = (hearingSide == HearingInstrumentSide.Left) ? hiLeft : hiRight;
			Volume volume = hearingInstrument.DeviceVolume;
			volume.Muted = !volume.Muted;
			hearingInstrument.DeviceVolume = volume;
		}

		/// <summary>
		/// The byte cast drops the slider's fractional part, so 12.6 is written as volume 12; the
		/// muted flag is kept from the current value.
		/// </summary>
		void OnCurrentMicrophoneLeftVolumeSliderChanged(float value)
		{
			Volume volume = hiLeft.MicrophoneVolume;
			volume.CurrentVolume = (byte)value;
			hiLeft.MicrophoneVolume = volume;
		}

		void OnCurrentMicrophoneRightVolumeSliderChanged(float value)
		{
			Volume volume = hiRight.MicrophoneVolume;
			volume.CurrentVolume = (byte)value;
			hiRight.MicrophoneVolume = volume;
		}

		void OnCurrentDeviceLeftVolumeSliderChanged(float value)
		{
			Volume volume = hiLeft.DeviceVolume;
			volume.CurrentVolume = (byte)value;
			hiLeft.DeviceVolume = volume;
		}

		void OnCurrentDeviceRightVolumeSliderChanged(float value)
		{
			Volume volume = hiRight.DeviceVolume;
			volume.CurrentVolume = (byte)value;
			hiRight.DeviceVolume = volume;
		}

		/// <summary>
		/// Volumes are written only where they differ from the defaults, then each connected
		/// instrument's selected program is reset. The reset state is raised explicitly because
		/// program resets are not covered by the instrument handler.
		/// </summary>
		void OnResetToFittedValues()
		{
			foreach (IHearingInstrument hi in hearingSystem.GetConnectedHearingInstruments())
			{
				if (hi.MicrophoneVolume != hi.DefaultMicrophoneVolume)
				{
					hi.MicrophoneVolume = hi.DefaultMicrophoneVolume;
				}

				if (hi.DeviceVolume != hi.DefaultDeviceVolume)
				{
					hi.DeviceVolume = hi.DefaultDeviceVolume;
				}

				hi.ResetSelectedProgramToFittedValues(true);
			}
			RaisePropertyChanged(() => ResetToFittedValuesAllowed);
		}

		/// <summary>
		/// Inverse of SelectedProgramIndexUnified: picker values 0 to 3 map to the same
		/// ProgramIndex and 4 and above add 2, so picker value 4 selects ProgramIndex 6.
		/// ProgramIndex 4 and 5 are never chosen here.
		/// </summary>
		void OnSelectedProgramChanged(int value)
		{
			foreach (IHearingInstrument hearingInstrument in hearingSystem.GetPairedHearingInstruments())
			{
				ProgramIndex programIndex;
				if (value < 4)
				{
					programIndex = (ProgramIndex)value;
				}
				else
				{
					programIndex = (ProgramIndex)(value + 2);
				}

				// Availability is checked per instrument, so in a binaural system one side may
				// switch while the other keeps its program, and the unified index then reads -1.
				if (hearingInstrument.AllPrograms[(int)programIndex].IsAvailable)
				{
					hearingInstrument.SelectedProgramIndex = programIndex;
				}
				else
				{
					// Forces rebinding and location reset of the picker.
					HearingInstrumentPropertyChanged(hearingInstrument, new PropertyChangedEventArgs(PropertyUtility.GetPropertyName(() => hearingInstrument.SelectedProgramIndex)));
				}
			}
		}

		/// <summary>
		/// Every observer change raises all progress-related properties, plus FirmwareUpdateAllowed
		/// and OngoingFirmwareUpdate, which depend on the update being in progress.
		/// </summary>
		void FirmwareUpdateProgressObserverPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(() => FirmwareUpdatePhase);
			RaisePropertyChanged(() => OngoingFirmwareUpdate);
			RaisePropertyChanged(() => FirmwareUpdateAllowed);
			RaisePropertyChanged(() => FirmwareUpdatePercentageCompleted);
			RaisePropertyChanged(() => FirmwareUpdateEstimatedTimeToComplete);
		}

		/// <summary>
		/// Builds the cloud-side description of one instrument, whichever side it is, despite the
		/// local name.
		/// </summary>
		HearingInstrumentDataModel CreateHIDataModel(IHearingInstrument hi)
		{
			HearingInstrumentDataModel rightHIDataModel = new HearingInstrumentDataModel();

			// The address bytes from BitConverter are resized to six entries, which drops trailing
			// bytes from a wider value or zero-pads a narrower one before Base64 encoding.
			byte[] addressBytes = BitConverter.GetBytes(hi.Info.BluetoothAddress);
			Array.Resize<byte>(ref addressBytes, 6);

			string base64String = ConversionHelpers.GetBase64StringFromBytes(addressBytes);
			string base64StringHIID = ConversionHelpers.GetBase64StringFromBytes(hi.Info.HIID);

			rightHIDataModel.EarSide = hi.Side == HearingInstrumentSide.Left ? CyveZo.XPlatform.Common.EarSide.Left : CyveZo.XPlatform.Common.EarSide.Right;
			rightHIDataModel.BTAddress = base64String;
			rightHIDataModel.HIID = base64StringHIID;
			// Brand is encoded as 1 for Obrirex and 2 for every other brand.
			rightHIDataModel.BrandId = hi.Info.ProductInfo.Brand == ProductInformationBrand.Obrirex ? 1 : 2;
			rightHIDataModel.CustomerCode = 0;
			rightHIDataModel.DeviceName = "";
			rightHIDataModel.FirmwareVersion = hi.Info.FirmwareRevision;
			rightHIDataModel.IsRFUEnabled = hi.IsRFUEnabled;
			rightHIDataModel.IsRFTEnabled = hi.IsRFTEnabled;
			// Only the timestamp part extracted from the last-fitted ID is sent.
			rightHIDataModel.LastFittedID = LastFittedIDUtility.ExtractTimestampFromLastFittedID(hi.LastFittedId);

			return rightHIDataModel;
		}

		/// <summary>
		/// Sends a device descriptor with fixed platform values, listing the right data model
		/// before the left and skipping whichever is null. It overwrites deviceID with the returned
		/// ID; the caller persists it.
		/// </summary>
		async Task RegisterMobileDevice(HearingInstrumentDataModel leftHIDataModel, HearingInstrumentDataModel rightHIDataModel)
		{
			MobileDeviceWithHearingInstruments device = new MobileDeviceWithHearingInstruments();
			device.DeviceID = this.deviceID;
			device.Language = language;
			device.Manufacturer = "Samsung";
			device.OSVersion = "Android45";
			device.Platform = CyveZo.XPlatform.CloudCommonData.Platform.Android;
			device.PNSHandle = "12345678923456789";
			device.Model = "S5";
			device.DeviceType = "Phone";
			device.HearingInstruments = new List<HearingInstrumentDataModel>();

			if (rightHIDataModel != null)
			{
				device.HearingInstruments.Add(rightHIDataModel);
			}

			if (leftHIDataModel != null)
			{
				device.HearingInstruments.Add(leftHIDataModel);
			}

			this.deviceID = await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.RegisterMobileDeviceAsync(device);
			logger.Trace($"DeviceID: {this.deviceID}");
		}

		/// <summary>
		/// Needs deviceID to be set first. If the latest consent is neither patient-agreed nor
		/// professional-agreed, patient agreement is submitted; otherwise nothing is sent.
		/// </summary>
		async Task HandleConsent(HearingInstrumentDataModel leftHIDataModel, HearingInstrumentDataModel rightHIDataModel)
		{
			ConsentModel latestConsent = await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.GetLatestConsentAsync(language, rightHIDataModel, leftHIDataModel, this.deviceID, null);
			logger.Trace("Consent status is: " + latestConsent.Status);
			if (latestConsent.Status != ConsentStatus.Patient_Agreed && latestConsent.Status != ConsentStatus.Hearing_Professional_Agreed)
			{
				await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.SubmitPatientConsent("", latestConsent.ConsentID, ConsentStatus.Patient_Agreed, rightHIDataModel, leftHIDataModel, deviceID, language, null);
			}
		}

		/// <summary>
		/// Puts the given model in its ear-side slot and leaves the other null for the cloud calls.
		/// Each FW-type status entry stores its RFU ID (in the field and in settings) before its
		/// package is downloaded. The first valid FW payload's firmware data is returned; if a
		/// package has none, the next FW entry is tried, and null comes back when none qualifies.
		/// </summary>
		async Task<FirmwareUpdateData> GetFirmwareUpdateData(HearingInstrumentDataModel hiDataModel)
		{
			HearingInstrumentDataModel leftHIDataModel = null;
			HearingInstrumentDataModel rightHIDataModel = null;

			if (hiDataModel.EarSide == CyveZo.XPlatform.Common.EarSide.Left)
			{
				leftHIDataModel = hiDataModel;
			}
			else
			{
				rightHIDataModel = hiDataModel;
			}

			List<RemoteFirmwareUpdateDataModel> remoteFirmwareUpdateDataModelList = await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.GetRFUHIStatusAsync(rightHIDataModel, leftHIDataModel, deviceID);

			foreach (RemoteFirmwareUpdateDataModel remoteFirmwareUpdateData in remoteFirmwareUpdateDataModelList)
			{
				if (remoteFirmwareUpdateData.RFUType == RemotePackageDataTypeRFU.FW)
				{
					rfuId = remoteFirmwareUpdateData.RFUID;
					logger.Trace($"RfuId: {rfuId}");
					persistenceManager.SetUserSetting(RFUIdSettingKey, rfuId);
					var result = await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.DownloadRFUAsync(rfuId, rightHIDataModel, leftHIDataModel);
					RemoteFirmwareUpdatePackage package = new RemoteFirmwareUpdatePackage();
					package.DeSerializeData(result.PackageData);
					foreach (RemoteFirmwareUpdatePackageData remoteFirmwareUpdatePackage in package.PackageContents)
					{
						var assignmentData = CyveZo.XPlatform.Helpers.Serializer.Deserialize<FirmwareUpdatePackageData>(remoteFirmwareUpdatePackage.PayLoadContent);
						if (assignmentData.IsRFUPackageDataValid() && remoteFirmwareUpdatePackage.RfuType == RemotePackageDataTypeRFU.FW)
						{
							return assignmentData.FirmwareData;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reports a status against the current rfuId field, which is set only by UpdateFirmware or
		/// GetFirmwareUpdateData.
		/// </summary>
		async Task UpdateRfuStatusAsync(HearingInstrumentDataModel hiDataModel, RemotePackageDataTypeRFU type, RFUStatus status)
		{
			var rfu = new RemoteFirmwareUpdateDataModel
			{
				HearingInstrument = hiDataModel,
				RFUID = this.rfuId,
				RFUType = type,
				Status = status,
				TargetedFirmwareVersion = ""
			};

			await CyveZo.XPlatform.CloudAgentMobile.CloudAgent.UpdateRFUHIStatusAsync(rfu);
		}

		/// <summary>
		/// Re-checks the FirmwareUpdateAllowed conditions at run time, so a command invoked after
		/// the state has changed does nothing. Only the left instrument is ever updated.
		/// </summary>
		async Task UpdateFirmware()
		{
			if (!hearingModel.DemoMode)
			{
				if (this.hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural
					|| this.hearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.LeftHIOnly)
				{
					if (this.hearingSystem.HILeft.State == HearingInstrumentState.Disconnected || this.hearingSystem.HILeft.State == HearingInstrumentState.Connected)
					{
						if (!OngoingFirmwareUpdate)
						{
							var currentHI = this.hearingSystem.HILeft;
							FirmwareUpdateData firmwareUpdateData;

							// One specific serial number takes the cloud path; every other
							// instrument reads its update data from the embedded resource.
							if (this.hearingSystem.HILeft.Info.SerialNumber == "1600805240")
							{
								HearingInstrumentDataModel leftHIDataModel = CreateHIDataModel(this.hearingSystem.HILeft);
								// Both IDs come from settings. Registration happens only when the
								// stored device ID is empty, and the returned ID is then saved
								// under DeviceIdSettingKey so that later runs reuse it.
								this.deviceID = persistenceManager.GetUserSettingAsString(DeviceIdSettingKey);
								this.rfuId = persistenceManager.GetUserSettingAsString(RFUIdSettingKey);
								if (deviceID == "")
								{
									await RegisterMobileDevice(leftHIDataModel, null);
									persistenceManager.SetUserSetting(DeviceIdSettingKey, this.deviceID);
								}
								await HandleConsent(leftHIDataModel, null);
								firmwareUpdateData = await GetFirmwareUpdateData(leftHIDataModel);
							}
							else
							{
								// Loads a JSON manifest resource from the assembly that holds
								// Strings and deserializes it with Json.NET into update data.
								using (StreamReader fileReader = new StreamReader(typeof(Strings).GetTypeInfo().Assembly.GetManifestResourceStream("Resources.L674P674C40_OK.json")))
								{
									string fileContent = fileReader.ReadToEnd();
									firmwareUpdateData = JsonConvert.DeserializeObject<FirmwareUpdateData>(fileContent);
								}
							}
							// When no update data was found, nothing is applied and no progress is
							// shown.
							if (firmwareUpdateData != null)
							{
								// The observer is created and subscribed before the apply call, so
								// progress properties read live values during the update; clearing
								// it afterwards returns them to their idle values.
								firmwareUpdateProgressObserver = new FirmwareUpdateProgressObserver();
								firmwareUpdateProgressObserver.PropertyChanged += FirmwareUpdateProgressObserverPropertyChanged;
								try
								{
									// Only FirmwareUpdateException is absorbed here, after which
									// the observer is unsubscribed and cleared.
									await firmwareUpdateManager.ApplyFirmwareUpdateAsync(this.hearingSystem.HILeft.Info.HIID, firmwareUpdateData, firmwareUpdateProgressObserver);
								}
								catch (FirmwareUpdateException) { }
								firmwareUpdateProgressObserver.PropertyChanged -= FirmwareUpdateProgressObserverPropertyChanged;
								firmwareUpdateProgressObserver = null;
								if (this.hearingSystem.HILeft.Info.SerialNumber == "1600805240")
								{
									HearingInstrumentDataModel leftHIDataModel = CreateHIDataModel(this.hearingSystem.HILeft);
								}
							}
						}
					}
				}
			}
		}

		async Task OnFirmwareUpdate()
        {
            await UpdateFirmware();
		}

		/// <summary>
		/// Reports NoFirmwareUpdate whenever no update is being applied.
		/// </summary>
		public FirmwareUpdateManagerFirmwareUpdatePhase FirmwareUpdatePhase
		{
			get
			{
				if (firmwareUpdateProgressObserver == null)
				{
					return FirmwareUpdateManagerFirmwareUpdatePhase.NoFirmwareUpdate;
				}
				return firmwareUpdateProgressObserver.FirmwareUpdateProgress.Phase;
			}
		}

		/// <summary>
		/// Reports 1.0 when no observer exists, and otherwise the observer's current progress.
		/// </summary>
		public double FirmwareUpdatePercentageCompleted
		{
			get
			{
				if (firmwareUpdateProgressObserver == null)
				{
					return 1.0;
				}
				return firmwareUpdateProgressObserver.FirmwareUpdateProgress.PercentageCompleted;
			}
		}

		/// <summary>
		/// Reports 0 when no update is being applied.
		/// </summary>
		public int FirmwareUpdateEstimatedTimeToComplete
		{
			get
			{
				if (firmwareUpdateProgressObserver == null)
				{
					return 0;
				}
				return firmwareUpdateProgressObserver.FirmwareUpdateProgress.EstimatedTimeToComplete;
			}
		}
	}

}
