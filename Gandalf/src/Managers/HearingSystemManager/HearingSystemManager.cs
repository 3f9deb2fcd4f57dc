/*
 * Tracks how connected the hearing model's current hearing system is and raises Connecting,
 * Connected and Disconnected events when that changes. When the current system changes, it
 * unsubscribes from the old system's instruments, resets the state to Disconnected and subscribes
 * to the new ones. After that, each instrument State change re-evaluates the whole system. A
 * partly connected system is reported as connected anyway once Timeout passes without full
 * connection. That timeout runs through the shared DelayedAction, which every Connected or
 * Disconnected report cancels.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Model.Helpers;

namespace Gandalf.Managers.HearingSystemManager
{
	public class HearingSystemManager : IHearingSystemManager
	{
		private readonly Model.IHearingModel _hearingModel;
		private readonly DelayedAction _delayedAction = new DelayedAction();

		/// <summary>
		/// Default timeout of 20 seconds for the partly connected case.
		/// </summary>
		public HearingSystemManager(Model.IHearingModel hearingModel)
			: this(hearingModel, TimeSpan.FromSeconds(20))
		{
		}

		public HearingSystemManager(Model.IHearingModel hearingModel, TimeSpan timeout)
		{
			Timeout = timeout;
			ConnectedState = HearingSystemConnectedState.Disconnected;

			_hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
			// The subscriptions are switched first and the new system is evaluated after. Because
			// the state was just reset to Disconnected, a new system that is already fully
			// connected produces a Connected event.
			_hearingModel.CurrentHearingSystemChanged += async (oldHearingSystem, newHearingSystem) =>
			{
				await HearingModelCurrentHearingSystemChangedAsync(oldHearingSystem, newHearingSystem);

				if (newHearingSystem != null)
					await WaitForHearingSystemFullyConnectedAsync(newHearingSystem);
			};

			// With no old system there is nothing to cancel, so this call only subscribes. The
			// state is then set from the current system without raising any event.
			HearingModelCurrentHearingSystemChangedAsync(null, _hearingModel.CurrentHearingSystem);
			UpdateConnectedState(_hearingModel.CurrentHearingSystem);
		}

		public TimeSpan Timeout { get; set; }

		public HearingSystemConnectedState ConnectedState { get; private set; }

		public event EventHandler<HearingSystemEventArgs> HearingSystemConnected;
		public event EventHandler<HearingSystemEventArgs> HearingSystemConnecting;
		public event EventHandler<HearingSystemEventArgs> HearingSystemDisconnected;

		private async Task HearingModelCurrentHearingSystemChangedAsync(Model.IHearingSystem oldHearingSystem, Model.IHearingSystem newHearingSystem)
		{
			//SubScribe / UnSubscribe
			if (oldHearingSystem != null)
			{
				oldHearingSystem.HearingSystemConfigurationChanged -= HearingSystemConfigurationChanged;

				// Unsubscribes from the instruments present now, and cancels any pending
				// partial-connection timeout so it cannot report the old system.
				foreach (var oldHearingInstrument in oldHearingSystem.HearingInstruments)
					oldHearingInstrument.PropertyChanged -= HearingInstrumentPropertyChanged;

				await _delayedAction.CancelAsync();
			}

			// Captured before the reset. A Disconnected event is raised only when the current
			// system becomes null and the old one had been partly or fully connected.
			var wasDisconnected = ConnectedState == HearingSystemConnectedState.Disconnected;
			ConnectedState = HearingSystemConnectedState.Disconnected;

			if (newHearingSystem == null && oldHearingSystem != null && !wasDisconnected)
				await OnHearingSystemDisconnected(oldHearingSystem);

			if (newHearingSystem != null)
			{
				newHearingSystem.HearingSystemConfigurationChanged += HearingSystemConfigurationChanged;

				// Only instruments in the collection at this moment are subscribed.
				foreach (var newHearingInstrument in newHearingSystem.HearingInstruments)
					newHearingInstrument.PropertyChanged += HearingInstrumentPropertyChanged;
			}
		}

		private void HearingSystemConfigurationChanged(Model.HearingSystemConfiguration hearingSystemConfiguration)
		{
		}

		private async void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			await HearingInstrumentPropertyChangedAsync(sender, e);
		}

		private async Task HearingInstrumentPropertyChangedAsync(object sender, PropertyChangedEventArgs e)
		{
			// Only State changes trigger a re-evaluation. The system evaluated is the model's
			// current one, not one taken from the sender.
			if ((sender is Model.IHearingInstrument) && e.PropertyName == nameof(Model.IHearingInstrument.State))
				await WaitForHearingSystemFullyConnectedAsync(_hearingModel.CurrentHearingSystem);
		}

		/// <summary>
		/// Events fire only on a state change; fully connected and disconnected return at once,
		/// while partly connected, whether changed or not, starts or restarts the timeout that reports
		/// connected anyway.
		/// </summary>
		private async Task WaitForHearingSystemFullyConnectedAsync(Model.IHearingSystem hearingSystem)
		{
			if (UpdateConnectedState(hearingSystem))
			{
				switch (ConnectedState)
				{
					case HearingSystemConnectedState.Disconnected:
						await OnHearingSystemDisconnected(hearingSystem);
						return;
					// After Connecting is raised, control falls through to the timeout scheduling
					// below.
					case HearingSystemConnectedState.PartialConnected:
						OnHearingSystemConnecting(hearingSystem);
						break;
					case HearingSystemConnectedState.FullConnected:
						await OnHearingSystemConnected(hearingSystem);
						return;
				}
			}

			// Also reached when the state stays PartialConnected, for example on another
			// instrument state change while one side is still missing, and then the timeout is
			// scheduled again.
			if (ConnectedState != HearingSystemConnectedState.PartialConnected)
				return;

			// The Connected event raised here carries PartialConnected as its state.
			_delayedAction.ExecuteDelayed(Timeout, async () =>
			{
				await OnHearingSystemConnected(hearingSystem);
			});
		}

		protected async Task OnHearingSystemConnected(Model.IHearingSystem hearingSystem)
		{
			// Cancelling first keeps a pending timeout from raising a second Connected event for
			// the same system.
			await _delayedAction.CancelAsync();
			HearingSystemConnected?.Invoke(this, new HearingSystemEventArgs(hearingSystem, ConnectedState, hearingSystem == _hearingModel.LiveHearingSystem));
		}

		protected void OnHearingSystemConnecting(Model.IHearingSystem hearingSystem)
		{
			HearingSystemConnecting?.Invoke(this, new HearingSystemEventArgs(hearingSystem, ConnectedState, hearingSystem == _hearingModel.LiveHearingSystem));
		}

		protected async Task OnHearingSystemDisconnected(Model.IHearingSystem hearingSystem)
		{
			await _delayedAction.CancelAsync();
			HearingSystemDisconnected?.Invoke(this, new HearingSystemEventArgs(hearingSystem, ConnectedState, hearingSystem == _hearingModel.LiveHearingSystem));
		}

		/// <summary>
		/// Full connection is checked first, then any connection, then the disconnected case. The
		/// method returns true only when ConnectedState actually changes. Example: at
		/// PartialConnected, the last missing side connects, so the state becomes FullConnected and
		/// the call returns true; calling again returns false.
		/// </summary>
		protected bool UpdateConnectedState(Model.IHearingSystem hearingSystem)
		{
			if (hearingSystem.HearingSystemFullyConnected())
			{
				if (ConnectedState != HearingSystemConnectedState.FullConnected)
				{
					ConnectedState = HearingSystemConnectedState.FullConnected;
					return true;
				}

				return false;
			}

			if (hearingSystem.AnyConnectedHearingInstruments())
			{
				if (ConnectedState != HearingSystemConnectedState.PartialConnected)
				{
					ConnectedState = HearingSystemConnectedState.PartialConnected;
					return true;
				}

				return false;
			}

			if (ConnectedState != HearingSystemConnectedState.Disconnected)
			{
				ConnectedState = HearingSystemConnectedState.Disconnected;
				return true;
			}

			return false;
		}
	}
}
