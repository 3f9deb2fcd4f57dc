/*
 * A view-model base for a screen showing connected hearing instruments. It weakly subscribes to
 * the hearing model, to both instruments, to the smart adjustment manager and to the program
 * manager. Instrument and manager property changes go through DelayedHearingSystemPropertyListener
 * and on to HearingSystemPropertyListener, which dispatches by property name to virtual hooks that
 * subclasses override. Volume and mute setters first force each side's selected program to match
 * the program manager's chosen available index, then hand off to the volume manager.
 */
using Gandalf.Classes;
using Gandalf.Home.SmartAdjust;
using Gandalf.Managers.VolumeManager;
using Model;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using System;
using System.Collections.Specialized;
using Gandalf;
using System.ComponentModel;
using System.Collections.Generic;
using Common;

namespace Gandalf.Home
{
	public class HIConnectedViewModel : MvvmCross.Core.ViewModels.MvxViewModel, IDisposable
	{
		/// <summary>
		/// True only while DelayHearingUpdates runs its handler; while set, instrument events are
		/// queued in deferredActions instead of being dispatched.
		/// </summary>
		private bool delayActions;
		private string leftConnectionState;
		private string rightConnectionState;
		/// <summary>
		/// Each subscription field holds a weak subscription token; disposing it detaches the
		/// handler, and replacing it without disposing leaves the old handler attached.
		/// </summary>
		private MvxWeakEventSubscription<IHearingModel, HearingSystemChangedEventArgs> weakHearingModelChanged;
		private MvxGeneralEventSubscription weakProgramReference;
		/// <summary>
		/// Tracks the manager's AvailableProgramCollectionChanged event, whereas
		/// availableProgramCollectionChangedSubscription tracks changes inside the current
		/// collection.
		/// </summary>
		private MvxGeneralEventSubscription availableProgramCollectionChanged;
		private MvxNotifyPropertyChangedEventSubscription weakPropertyChangedLeft;
		private MvxNotifyPropertyChangedEventSubscription weakPropertyChangedRight;
		private MvxNotifyCollectionChangedEventSubscription availableProgramCollectionChangedSubscription;
		private IProgramManager programManager;
		internal IHearingModel hearingModel;
		private readonly IVolumeManager _volumeManager;
		protected readonly ITracker Tracker;

		public void Dispose()
        {
			// With finalization suppressed the finalizer never runs after an explicit Dispose;
			// Dispose(false) would do nothing anyway.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Assigning null through the property runs its setter, which disposes the three
				// program manager subscriptions.
				ProgramManager = null;
				DisposeIt(ref weakProgramReference);
				DisposeIt(ref weakHearingModelChanged);
				DisposeIt(ref weakPropertyChangedLeft);
				DisposeIt(ref weakPropertyChangedRight);
				DisposeIt(ref availableProgramCollectionChangedSubscription);
			}
		}

		/// <summary>
		/// Resets the field through ref after disposing, so a second Dispose call skips it instead
		/// of disposing twice.
		/// </summary>
		private static void DisposeIt<T>(ref T d) where T : IDisposable
		{
			if (d != null)
			{
				d.Dispose();
				d = default(T);
			}
		}

		public HIConnectedViewModel(IVolumeManager volumeManager)
		{
			_volumeManager = volumeManager;
			Tracker = Mvx.Resolve<ITracker>();
			// Assigned through the property rather than the field so the setter creates the
			// program manager subscriptions.
			ProgramManager = Mvx.GetSingleton<IProgramManager>();
			ChargingManager = Mvx.GetSingleton<IChargingManager>();
			SmartManager = Mvx.GetSingleton<ISmartAdjustmentManager>();
			hearingModel = Mvx.GetSingleton<IHearingModel>();
			// Lets SwitchDemoLiveModel move the instrument subscriptions when the hearing model
			// replaces its current hearing system.
			weakHearingModelChanged = new MvxWeakEventSubscription<IHearingModel, HearingSystemChangedEventArgs>(hearingModel, nameof(hearingModel.HearingSystemChanged), SwitchDemoLiveModel);
			weakPropertyChangedLeft = hearingModel.CurrentHearingSystem.HILeft.WeakSubscribe(DelayedHearingSystemPropertyListener);
			weakPropertyChangedRight = hearingModel.CurrentHearingSystem.HIRight.WeakSubscribe(DelayedHearingSystemPropertyListener);
			// Smart manager changes share the instrument listener; as the sender is not an
			// IHearingInstrument, the base dispatch returns early for them.
			SmartManager.WeakSubscribe(DelayedHearingSystemPropertyListener);
		}

		~HIConnectedViewModel()
		{
			Dispose(false);
		}

		static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<HIConnectedViewModel>();

		/// <summary>
		/// Holds the text of the left instrument's State, written by
		/// DelayedHearingSystemPropertyListener; SetProperty raises a change notification when the
		/// value changes.
		/// </summary>
		public string LeftConnectionState
		{
			get { return leftConnectionState; }
			set { SetProperty(ref leftConnectionState, value); }
		}

		public string RightConnectionState
		{
			get { return rightConnectionState; }
			set { SetProperty(ref rightConnectionState, value); }
		}

		/// <summary>
		/// Null when hearingModel is null, so callers such as ConnectivityChanged rely on the model
		/// being present.
		/// </summary>
		internal IHearingSystem HearingSystem
		{
			get { return hearingModel?.CurrentHearingSystem; }
		}

		internal ISmartAdjustmentManager SmartManager
		{
			get;
			private set;
		}

		internal IChargingManager ChargingManager
		{
			get;
			private set;
		}

		public IProgramManager ProgramManager
		{
			get { return programManager; }
			// Old subscriptions are disposed before the new manager is stored;
			// weakProgramReference is not null-checked because this setter assigns it whenever
			// programManager becomes non-null.
			set
			{
				if (programManager != null)
				{
					weakProgramReference.Dispose();
					weakProgramReference = null;

					availableProgramCollectionChanged?.Dispose();
					availableProgramCollectionChanged = null;

					availableProgramCollectionChangedSubscription?.Dispose();
					availableProgramCollectionChangedSubscription = null;
				}

				programManager = value;

				if (programManager != null)
				{
					// The events are found by name through reflection, so these strings must match
					// the event names declared on IProgramManager.
					weakProgramReference = typeof(IProgramManager).GetEvent("ProgramSelectionChanged").WeakSubscribe(programManager, ProgramSelectionChanged);
					availableProgramCollectionChanged = typeof(IProgramManager).GetEvent("AvailableProgramCollectionChanged").WeakSubscribe(programManager, AvailableCollectionChanged);
					availableProgramCollectionChangedSubscription = programManager.AvailableProgramDefinitions.WeakSubscribe(AvailableProgramCollectionChanged);
				}
			}
		}

		/// <summary>
		/// Connection state strings are refreshed at once even while updates are delayed; only the
		/// dispatch to HearingSystemPropertyListener can be deferred.
		/// </summary>
		public void DelayedHearingSystemPropertyListener(object sender, PropertyChangedEventArgs pce)
		{
			if (pce.PropertyName == "State")
			{
				var instrument = sender as IHearingInstrument;
				if (instrument != null)
				{
					if (instrument.Side == HearingInstrumentSide.Left)
						LeftConnectionState = instrument.State.ToString();
					else
						RightConnectionState = instrument.State.ToString();
				}
			}
			if (delayActions)
			{
				deferredActions.Add(new object[] { sender, pce });
			}
			else
			{
				HearingSystemPropertyListener(sender, pce);
			}
		}

		/// <summary>
		/// Each entry is a two-element array of sender and PropertyChangedEventArgs, replayed in
		/// arrival order.
		/// </summary>
		List<object[]> deferredActions = new List<object[]>();

		/// <summary>
		/// Runs handler with dispatch suspended, then replays queued events after EndUpdating. For
		/// example, a handler that changes MicrophoneVolume and then SelectedProgramIndex queues
		/// two events, which are dispatched in that order once delayActions is false. If handler
		/// throws, the exception propagates after the finally block and the queued events stay in
		/// deferredActions until a later call.
		/// </summary>
		public void DelayHearingUpdates(Action handler)
		{
			delayActions = true;
			List<object[]> localDeferred;
			try
			{
				NotifyPropertyChangedBase.BeginUpdating();
				handler.Invoke();
				localDeferred = deferredActions;
				// The list is swapped before replay so events raised during replay go to a fresh
				// list instead of changing the one being enumerated.
				deferredActions = new List<object[]>();
			}
			finally
			{
				delayActions = false;
				NotifyPropertyChangedBase.EndUpdating();
			}
			if (localDeferred != null && localDeferred.Count > 0)
			{
				foreach (object[] item in localDeferred)
				{
					// delayActions is already false here, so events raised by the hooks during
					// replay are dispatched directly.
					HearingSystemPropertyListener(item[0], (item[1] as PropertyChangedEventArgs));
				}
			}
		}

		/// <summary>
		/// Drops the subscriptions to the previous system's instruments, records the demo mode
		/// transition from hearingModel.DemoMode as it is when the event fires, and subscribes to
		/// the new system's instruments.
		/// </summary>
		private void SwitchDemoLiveModel(object sender, HearingSystemChangedEventArgs eventArgs)
		{
			if (weakPropertyChangedLeft != null)
			{
				weakPropertyChangedLeft.Dispose();
				weakPropertyChangedRight.Dispose();
			}

			Tracker.DemoModeEvent().TransitionChanged(hearingModel.DemoMode ? DemoModeTransition.Activated : DemoModeTransition.Deactivated);
			weakPropertyChangedLeft = eventArgs.NewSystem.HILeft.WeakSubscribe(DelayedHearingSystemPropertyListener);
			weakPropertyChangedRight = eventArgs.NewSystem.HIRight.WeakSubscribe(DelayedHearingSystemPropertyListener);
		}

		/// <summary>
		/// Full dispatch happens only while the instrument is Connected; otherwise only a State
		/// change reaches ConnectivityChanged. The two switches are independent, so MixInState
		/// calls both MicrophoneVolumeChanged and MixInStateChanged.
		/// </summary>
		internal virtual void HearingSystemPropertyListener(object sender, PropertyChangedEventArgs pce)
		{
			var instrument = sender as IHearingInstrument;
			if (instrument == null)
				return;

			if (instrument.State == HearingInstrumentState.Connected)
			{
				switch (pce.PropertyName)
				{
					case "State":
						ConnectivityChanged(instrument);
						break;
					case "MicrophoneVolume":
					case "DeviceVolume":
					case "IsDeviceConnected":
					case "MixInState":
						MicrophoneVolumeChanged(instrument);
						break;
					case "SelectedProgramIndex":
						SelectedProgramChangedFromHI(instrument);
						break;
					case "BatteryChargerState":
						BatteryChargingStateChanged(instrument);
						break;
					case "BatteryLevel":
						BatteryLevelChanged(instrument);
						break;
				}

				switch (pce.PropertyName)
				{
					case "MixInState":
						MixInStateChanged(instrument);
						break;
					case "GainInfo":
						GainInfoChanged(instrument);
						break;
					case "OngoingProgramChange":
						// Fires only when the flag turns false, marking the end of a program
						// change rather than its start.
						if (!instrument.OngoingProgramChange)
						{
							ProgramChangedCompleted(instrument);
						}
						break;
					case "DefaultFeatureValuesChanged":
						DefaultFeatureValuesChanged(instrument);
						break;
				}
			}
			else if (pce.PropertyName == "State")
			{
				ConnectivityChanged(instrument);
			}
		}
		/// <summary>
		/// Empty hooks, overridden by subclasses that react to the matching instrument property.
		/// </summary>
		internal virtual void BatteryChargingStateChanged(IHearingInstrument instrument)
		{

		}
		internal virtual void BatteryLevelChanged(IHearingInstrument instrument)
		{

		}
		internal virtual void ProgramChangedCompleted(IHearingInstrument instrument)
		{

		}
		internal virtual void MixInStateChanged(IHearingInstrument instrument)
		{

		}
		internal virtual void DefaultFeatureValuesChanged(IHearingInstrument instrument)
		{

		}
		internal virtual void GainInfoChanged(IHearingInstrument instrument)
		{

		}
		internal virtual void SoundEnhanceValueChanged(IHearingInstrument instrument, IProgram program)
		{

		}
		/// <summary>
		/// Runs on every State change; when no instrument is connected, or the instruments are
		/// charging, the smart manager is told it is disconnected.
		/// </summary>
		internal virtual void ConnectivityChanged(IHearingInstrument hearingInstrument)
		{
			if (HearingSystem.AnyConnectedHearingInstruments() == false || HearingSystem.IsHIsCharging())
			{
				SmartManager.Disconnected();
			}
		}

		/// <summary>
		/// The manager replaced its collection, so the collection subscription is moved to the new
		/// instance and a Reset is raised so subclasses rebuild from scratch.
		/// </summary>
		internal virtual void AvailableCollectionChanged(object source, EventArgs args)
		{
			availableProgramCollectionChangedSubscription?.Dispose();
			availableProgramCollectionChangedSubscription = null;

			if (programManager?.AvailableProgramDefinitions != null)
			{
				availableProgramCollectionChangedSubscription = programManager.AvailableProgramDefinitions.WeakSubscribe(AvailableProgramCollectionChanged);
				AvailableProgramCollectionChanged(programManager.AvailableProgramDefinitions, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		internal virtual void SelectedProgramChangedFromHI(IHearingInstrument hearingInstrument) {}

		internal virtual void MicrophoneVolumeChanged(IHearingInstrument hearingInstrument) { }

		internal virtual void ProgramSelectionChanged(object source, EventArgs args) { }

		internal virtual void AvailableProgramCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { }

		/// <summary>
		/// Returns false as soon as a connected side has an audible source: live volumes for the
		/// instrument's active program, otherwise the program's last known volumes. Device volume
		/// counts only when the program HasDevice. Disconnected sides count as silent, so if the
		/// left is connected with an unmuted microphone the result is false, and if both sides are
		/// disconnected it is true.
		/// </summary>
		internal bool IsSilent(IHearingInstrument li, IHearingInstrument hi, IProgram lip, IProgram hip)
		{
			if (li.State == HearingInstrumentState.Connected)
			{
				if (li.GetSelectedProgram() == lip)
				{
					if (lip.HasDevice && li.DeviceVolume.Muted == false) return false;
					if (li.MicrophoneVolume.Muted == false) return false;
				}
				else
				{
					if (lip.HasDevice && lip.LastKnownDeviceVolume.Muted == false) return false;
					if (lip.LastKnownMicrophoneVolume.Muted == false) return false;
				}
			}

			if (hi.State == HearingInstrumentState.Connected)
			{
				if (hi.GetSelectedProgram() == hip)
				{
					if (hip.HasDevice && hi.DeviceVolume.Muted == false) return false;
					if (hi.MicrophoneVolume.Muted == false) return false;
				}
				else
				{
					if (hip.HasDevice && hip.LastKnownDeviceVolume.Muted == false) return false;
					if (hip.LastKnownMicrophoneVolume.Muted == false) return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Single-side form of IsSilent with the same rules; a disconnected instrument counts as
		/// silent.
		/// </summary>
		protected bool IsSideSilent(IHearingInstrument hi, IProgram program)
		{
			if (hi.State == HearingInstrumentState.Connected)
			{
				if (hi.GetSelectedProgram() == program)
				{
					if (program.HasDevice && hi.DeviceVolume.Muted == false) return false;
					if (hi.MicrophoneVolume.Muted == false) return false;
				}
				else
				{
					if (program.HasDevice && program.LastKnownDeviceVolume.Muted == false) return false;
					if (program.LastKnownMicrophoneVolume.Muted == false) return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unmuting uses the dedicated SetMicrophoneUnmute call rather than SetMicrophoneMute with
		/// false.
		/// </summary>
		internal void SetMicrophoneMuteBoth(bool muted)
		{
			EnsureLeftProgram();
			EnsureRightProgram();
			if (!muted)
				_volumeManager.SetMicrophoneUnmute(VolumeSide.All);
			else
				_volumeManager.SetMicrophoneMute(VolumeSide.All, true);
		}

		internal void SetMicrophoneMuteLeft(bool muted)
		{
			EnsureLeftProgram();
			_volumeManager.SetMicrophoneMute(VolumeSide.Left, muted);
		}

		internal void SetMicrophoneMuteRight(bool muted)
		{
			EnsureRightProgram();
			_volumeManager.SetMicrophoneMute(VolumeSide.Right, muted);
		}

		internal void SetDeviceMuteBoth(bool muted)
		{
			EnsureLeftProgram();
			EnsureRightProgram();
			if (!muted)
				_volumeManager.SetDeviceUnmute(VolumeSide.All);
			else 
				_volumeManager.SetDeviceMute(VolumeSide.All, true);
		}

		/// <summary>
		/// Writes the program manager's left choice to the instrument only when the index is in
		/// range and differs. For example, AvailableIndexLeft 1 with definition Index 3 and
		/// selected index 0 sets the instrument to 3, while an index of -1 leaves it unchanged.
		/// ProgramManager must be non-null.
		/// </summary>
		internal void EnsureLeftProgram()
		{
			if (ProgramManager.AvailableIndexLeft >= 0 &&
				ProgramManager.AvailableIndexLeft < ProgramManager.AvailableProgramDefinitions.Count &&
				ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexLeft].Index != (int)hearingModel.CurrentHearingSystem.HILeft.SelectedProgramIndex)
			{
				logger.Trace("Force setting Left to {0}", (ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexLeft].Index);
				hearingModel.CurrentHearingSystem.HILeft.SelectedProgramIndex = (ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexLeft].Index;
			}
		}

		/// <summary>
		/// Right-side mirror of EnsureLeftProgram with the same range check and rules.
		/// </summary>
		internal void EnsureRightProgram()
		{
			if (ProgramManager.AvailableIndexRight >= 0 &&
				ProgramManager.AvailableIndexRight < ProgramManager.AvailableProgramDefinitions.Count &&
				ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexRight].Index != (int)hearingModel.CurrentHearingSystem.HIRight.SelectedProgramIndex)
			{
				logger.Trace("Force setting Right to {0}", (ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexRight].Index);
				hearingModel.CurrentHearingSystem.HIRight.SelectedProgramIndex = (ProgramIndex)ProgramManager.AvailableProgramDefinitions[ProgramManager.AvailableIndexRight].Index;
			}
		}

		internal void SetDeviceMuteLeft(bool muted)
		{
			EnsureLeftProgram();
			_volumeManager.SetDeviceMute(VolumeSide.Left, muted);
		}

		internal void SetDeviceMuteRight(bool muted)
		{
			EnsureRightProgram();
			_volumeManager.SetDeviceMute(VolumeSide.Right, muted);
		}

		internal void SetMicrophoneVolumeBoth(int volume)
		{
			EnsureLeftProgram();
			EnsureRightProgram();
			_volumeManager.SetMicrophoneVolume(VolumeSide.All, volume);
		}

		internal void SetMicrophoneVolumeLeft(int volume)
		{
			EnsureLeftProgram();
		    _volumeManager.SetMicrophoneVolume(VolumeSide.Left, volume);
		}

		internal void SetMicrophoneVolumeRight(int volume)
		{
			EnsureRightProgram();
			_volumeManager.SetMicrophoneVolume(VolumeSide.Right, volume);
		}

		internal void SetDeviceVolumeBoth(int volume)
		{
			EnsureLeftProgram();
			EnsureRightProgram();
			_volumeManager.SetDeviceVolume(VolumeSide.All, volume);
		}

		internal void SetDeviceVolumeLeft(int volume)
		{
			EnsureLeftProgram();
			_volumeManager.SetDeviceVolume(VolumeSide.Left, volume);
		}

		internal void SetDeviceVolumeRight(int volume)
		{
			EnsureRightProgram();
			_volumeManager.SetDeviceVolume(VolumeSide.Right, volume);
		}

		/// <summary>
		/// The getters read live instrument volumes directly, without the volume manager and
		/// without calling the Ensure methods.
		/// </summary>
		internal int GetDeviceVolumeRight()
		{
			return hearingModel.CurrentHearingSystem.HIRight.DeviceVolume.CurrentVolume;
		}

		internal int GetDeviceVolumeLeft()
		{
			return hearingModel.CurrentHearingSystem.HILeft.DeviceVolume.CurrentVolume;
		}

		internal int GetMicrophoneVolumeRight()
		{
			return hearingModel.CurrentHearingSystem.HIRight.MicrophoneVolume.CurrentVolume;
		}

		internal int GetMicrophoneVolumeLeft()
		{
			return hearingModel.CurrentHearingSystem.HILeft.MicrophoneVolume.CurrentVolume;
		}
	}
}
