/*
 * Watches the state of the current hearing system's left and right instruments. When one newly
 * becomes Disconnected, it hands that instrument to the location manager, and on iOS also stores
 * the phone's current position on it. The hearing model's system-changed event moves the
 * PropertyChanged subscriptions from the old system to the new one. A per-side last state filters
 * repeated notifications, so only a change to Entered or Disconnected passes. Outside demo mode,
 * disconnects during initial discovery or a pending entry flow are ignored.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Common;
using Common.Logging;
using Persistence;
using Model;

namespace Gandalf.Location
{
	public class FinderLocationManager : IManager
	{
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<FinderLocationManager>();
		private readonly IPersistenceManager _persistenceManager;
		private IHearingModel _hearingModel;
		private IHearingSystem _hearingSystem;
		private IHearingInstrument _hiLeft;
		private IHearingInstrument _hiRight;
		private readonly IConnectionManager _connectionManager;
		private readonly ILocationManager _locationManager;

		/// <summary>
		/// Both sides start as Disconnected, so a first Disconnected notification for a side counts
		/// as no change and is skipped; only after an Entered does a later Disconnected pass.
		/// </summary>
		private HearingInstrumentState _hiLeftLastConnectionState = HearingInstrumentState.Disconnected;
		private HearingInstrumentState _hiRightLastConnectionState = HearingInstrumentState.Disconnected;

		public FinderLocationManager(IPersistenceManager persistenceManager, IConnectionManager connectionManager, ILocationManager locationManager, IHearingModel hearingModel)
		{
			_persistenceManager = persistenceManager;
			_connectionManager = connectionManager;
			_locationManager = locationManager;
			_hearingModel = hearingModel;

			this.Init();
		}

		/// <summary>
		/// Caches the system and both instruments; shutdown later detaches through the cached
		/// system.
		/// </summary>
		private void AttachToHearingSystem(IHearingSystem newHearingSystem)
		{
			_hearingSystem = newHearingSystem;
			_hiLeft = _hearingSystem.HILeft;
			_hiRight = _hearingSystem.HIRight;
			_hiLeft.PropertyChanged += this.HiPropertyChanged;
			_hiRight.PropertyChanged += this.HiPropertyChanged;
		}

		private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
		{
			oldHearingSystem.HILeft.PropertyChanged -= this.HiPropertyChanged;
			oldHearingSystem.HIRight.PropertyChanged -= this.HiPropertyChanged;
		}

		private void Init()
		{
			// Each switch detaches from the old system before attaching to the new one, so only
			// the current system's instruments raise into HiPropertyChanged.
			_hearingModel.CurrentHearingSystemChanged += (oldHearingSystem, newHearingSystem) =>
			{
				this.DetachFromHearingSystem(oldHearingSystem);
				this.AttachToHearingSystem(newHearingSystem);
			};

			this.AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
		}

		private async void HiPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var hi = sender as IHearingInstrument;
			// ShouldUpdateLocation runs before the Disconnected test and records the new state as
			// a side effect, so an Entered change is remembered here even though nothing else
			// happens for it.
			if (e.PropertyName == "State" && this.ShouldUpdateLocation(hi) && hi.State == HearingInstrumentState.Disconnected)
			{
				var isDemoHI = _hearingModel.DemoMode;
				var isEntryFlowPending = !_persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");
				// Outside demo mode, the disconnect goes on only when discovery is in
				// WaitingForNewConnection and the entry flow setting is true. For example, a
				// disconnect during discovery is dropped, and because the side's state is already
				// recorded it is not replayed later.
				if (!isDemoHI && (_connectionManager.DiscoverState != ConnectionManagerDiscoverState.WaitingForNewConnection || isEntryFlowPending))
				{
					logger.Info(" - Disconnect ignored due to ongoing initial discovery or ongoing entry flow.");
					return;
				}

				if (_locationManager != null && _locationManager.IsConnected)
				{
					_locationManager.ChangeLastKnown(hi);

					// In iOS, a disconnect event does not have a valid location. Therefore, we use locationManager.getPosition() to fetch it
					if (DeviceInfo.Platform == DevicePlatform.iOS)
					{
                        // Awaiting yields here, so the instrument's state can change again before
                        // the position arrives.
                        var position = await _locationManager.GetPosAsync();

						// Notice: LastKnownLocation will be null when bluetooth state = off
						var timestampOnLog = System.DateTimeOffset.Now;
						// LastKnownLocation is null when Bluetooth is off, so its timestamp is
						// only set when it exists.
						if (hi.LastKnownLocation != null)
						{
							hi.LastKnownLocation.Timestamp = timestampOnLog;
						}

						if (position != null)
						{
							// A new Place replaces LastKnownLocation, keeping only the previous
							// name and reusing the timestamp set above.
							var currentPosition = Place.Default();
							currentPosition.Name = hi.LastKnownLocation?.Name;
							currentPosition.Latitude = position.Latitude;
							currentPosition.Longitude = position.Longitude;
							currentPosition.Timestamp = timestampOnLog;
							hi.LastKnownLocation = currentPosition;

							logger.Trace("FinderLocationManager::HiPropertyChanged() Position object: lat: {0}, lon: {1}, side: {2}", position.Latitude, position.Longitude, hi.Side);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for a change to Entered or Disconnected from the side's last recorded
		/// state, and records that state. Other states return false and update nothing. For
		/// example, a left side going Entered, Disconnected, Disconnected yields true, true, false.
		/// A side other than Left or Right throws.
		/// </summary>
		private bool ShouldUpdateLocation(IHearingInstrument hearingInstrument)
		{
			var shouldUpdatePosition = false;
			if (hearingInstrument.State == HearingInstrumentState.Entered ||
				hearingInstrument.State == HearingInstrumentState.Disconnected)
			{
				switch (hearingInstrument.Side)
				{
					case HearingInstrumentSide.Left:
						shouldUpdatePosition = hearingInstrument.State != _hiLeftLastConnectionState;
						if (shouldUpdatePosition)
						{
							_hiLeftLastConnectionState = hearingInstrument.State;
						}
						break;
					case HearingInstrumentSide.Right:
						shouldUpdatePosition = hearingInstrument.State != _hiRightLastConnectionState;
						if (shouldUpdatePosition)
						{
							_hiRightLastConnectionState = hearingInstrument.State;
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			return shouldUpdatePosition;
		}

		#region IManager implementation
		public void OnManagerSystemReady()
		{
		}

		/// <summary>
		/// Needs an attached system, since it detaches through _hearingSystem before clearing the
		/// cached references.
		/// </summary>
		public void OnManagerSystemShutdown()
		{
			this.DetachFromHearingSystem(_hearingSystem);
			_hiLeft = null;
			_hiRight = null;
			_hearingSystem = null;
			_hearingModel = null;
		}
		#endregion
	}
}
