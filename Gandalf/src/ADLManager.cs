/*
 * Sends the hearing instruments' ADL data to the cloud about once per configured interval, and
 * retries until a send succeeds. SendADLDataIfNeeded reads the last successful send time from
 * persisted user settings. It either sends at once or arms a timer for the time that remains. The
 * timer handler calls SendADLDataAsync, which checks a series of device and cloud preconditions. A
 * failed check reschedules a retry through ResetTimer, so at most one timer is held in
 * sendAdlTimer. Network recovery, hearing-system configuration changes and cloud availability
 * changes all feed back into this same timer.
 */
using System;
using Common;
using Common.ErrorHandling;
using Common.Extensions;
using Common.Logging;

using BLE;
using Cloud;
using Model;
using MvvmCross.Platform;
using Model.Configuration;
using Persistence;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;


namespace Gandalf
{
	public class ADLManager
	{
		private readonly INetworkMonitor _networkMonitor;

		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ADLManager>();

		/// <summary>
		/// Static, so every instance shares one interval. The constructor overwrites it from
		/// configuration, and SetAdlInterval can change it again. The one-day value only applies
		/// before construction.
		/// </summary>
		private static TimeSpan AdlInterval = TimeSpan.FromDays(1);

		/// <summary>
		/// Delay used after a failed precondition or a failed send, and after a new hearing-system
		/// configuration.
		/// </summary>
		private static readonly TimeSpan RetryTimeout = TimeSpan.FromMinutes(2);

		/// <summary>
		/// The only pending timer. ResetTimer stops it and replaces it each time a new delay is
		/// scheduled.
		/// </summary>
		private Timer sendAdlTimer;
		/// <summary>
		/// In-memory copy of the UTC time of the last successful send. It is null when no send has
		/// been recorded.
		/// </summary>
		private DateTime? lastSyncDate;
		private IPersistenceManager settingsManager;
		private ConfigurationManager configurationManager;
		private const string LastSyncDataSettingsKey = "Gandalf.ADLManager.LastSyncDataSettingsKey";
		/// <summary>
		/// Round-trip format, so that ParseExact with RoundtripKind restores a UTC DateTime from
		/// the stored string.
		/// </summary>
		private const string LastSyncDateFormat = "O";

		/// <summary>
		/// Applies the new interval immediately by recomputing the remaining delay from the stored
		/// last sync date.
		/// </summary>
		public void SetAdlInterval(TimeSpan interval)
		{
			AdlInterval = interval;
			SendADLDataIfNeeded();
		}

		public ADLManager(ConfigurationManager config)
		{
			configurationManager = config;
			// The configuration value is in minutes, so 1440 gives one day.
			AdlInterval = TimeSpan.FromMinutes(config.Configuration.AdlSendInterval);

			logger.Trace("Init started");
			settingsManager = Mvx.GetSingleton<IPersistenceManager>();
			_networkMonitor = Mvx.GetSingleton<INetworkMonitor>();

			Mvx.GetSingleton<IHearingModel>().LiveHearingSystem.HearingSystemConfigurationChanged += hearingSystemConfiguration =>
			{
				// Only reacts once a send has succeeded, and not when the configuration became
				// None.
				if (hearingSystemConfiguration != HearingSystemConfiguration.None && lastSyncDate.HasValue)
				{
					logger.Trace("New hearing system configuration - restart adl data delivery process");
					// The stored value is blanked so that IsNullOrWhiteSpace in
					// SendADLDataIfNeeded finds no date. The field is cleared as well, because
					// that method keeps the in-memory value when the setting is blank.
					settingsManager.SetUserSetting(LastSyncDataSettingsKey, "");
					lastSyncDate = null;
					ResetTimer(sendAdlTimer, RetryTimeout);
				}
			};

			var cm = Mvx.GetSingleton<ICloudManager>();
			// Must exist before the SendADLDataIfNeeded call below, because SendADLDataAsync sets
			// cmMonitor.HandleChanges when the cloud is unavailable.
			cmMonitor = new CloudAvailabilityMonitor(cm, obj => CloudAvailabilityChangedHandler(obj));
			_networkMonitor.StatusChanged += NetworkMonitor_StatusChanged;

			SendADLDataIfNeeded();
		}

		private void NetworkMonitor_StatusChanged(object sender, EventArgs e)
		{
			// Ignores transitions to an unavailable network.
			if (_networkMonitor.IsNetworkAvailable)
			{
				SendADLDataIfNeeded();
			}
		}

		/// <summary>
		/// Runs on timer expiry and is also called directly with null arguments. In that case
		/// ResetTimer receives a null old timer and only replaces sendAdlTimer.
		/// </summary>
		private async void SendAdlTimer_timerExpired(object s, EventArgs e)
		{
			logger.Trace("Timer expiration handler called, sending ADL data");

			// Nothing is done on failure here, because SendADLDataAsync has already scheduled a
			// retry or armed the cloud monitor.
			if (await SendADLDataAsync())
			{
				var newLastSyncDate = DateTime.UtcNow;

				logger.Trace("Last sync date being set to {0}", newLastSyncDate);

				settingsManager.SetUserSetting(LastSyncDataSettingsKey, newLastSyncDate.ToString(LastSyncDateFormat, CultureInfo.InvariantCulture));
				lastSyncDate = newLastSyncDate;
				// After a success the next send waits a full AdlInterval rather than RetryTimeout.
				ResetTimer(s as Timer, AdlInterval);
			}
		}

		/// <summary>
		/// Runs the guards in order and then sends one ADLInfo per connected instrument in a single
		/// call. It returns false on any refusal or failure, and nearly every false path schedules
		/// a retry after RetryTimeout. When throwOnError is true, only a failure of the cloud send
		/// itself is rethrown.
		/// </summary>
		public async Task<bool> SendADLDataAsync(bool throwOnError = false)
		{
			var HearingModel = Mvx.GetSingleton<IHearingModel>();
			var cm = Mvx.GetSingleton<ICloudManager>();
			var fwManager = Mvx.GetSingleton<IFirmwareUpdateManager>();

			var dict = new System.Collections.Generic.Dictionary<IHearingInstrument, ADLInfo>();

			if (HearingModel.DemoMode)
			{
				logger.Trace("Unable to send ADL: App is in demo mode");
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			// This path arms no timer. Retrying waits for CloudAvailabilityChanged, which the
			// monitor forwards only while HandleChanges is true.
			if (cm.Consent.CloudAvailability == CloudAvailabilityInfo.None || !cm.Consent.CloudAvailability.CanLogData)
			{
				logger.Trace("Unable to send ADL: Cloud is currently not available");
				cmMonitor.HandleChanges = true;
				return false;
			}

			if (HearingModel.LiveHearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.None)
			{
				logger.Trace("Unable to send ADL: No hearing system configuration");
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			if (!HearingModel.LiveHearingSystem.HearingSystemFullyConnected())
			{
				logger.Trace("Unable to send ADL: Hearing system is not fully connected");
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			// Any connected instrument that is busy reading history, applying a remote fine-tuning
			// package or streaming audio blocks the send. The helper schedules the retry.
			if (!CheckConnectedHearingInstruments(HearingModel, hi => hi.GettingDeviceHistoryRecord, "Unable to send ADL: Getting device history record"))
				return false;

			if (!CheckConnectedHearingInstruments(HearingModel, hi => hi.ApplyingRemoteFineTuningPackage, "Unable to send ADL: Ongoing RFT apply"))
				return false;

			if (!CheckConnectedHearingInstruments(HearingModel, hi => hi.IsStreamingAudio, "Unable to send ADL: Hearing system is streaming audio"))
				return false;

			if(fwManager.OngoingFirmwareUpdate())
			{
				logger.Trace("Unable to send ADL: Ongoing firmware update");
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			// One invalid or failed instrument aborts the whole send, so partial data is never
			// uploaded.
			foreach (var hi in HearingModel.LiveHearingSystem.GetConnectedHearingInstruments())
			{
				ADLInfo info;

				try
				{
					dict[hi] = info = await hi.GetADLInfoAsync();
				}
				catch (BLEDeviceException ex)
				{
					logger.Trace("Failed to get ADL info from {0} HI (BLEDeviceException)", hi.Side);
					await LogError("Failed to get ADL data", ex);
					info = null;
				}
				catch (InvalidOperationException ex)
				{
					logger.Trace("Failed to get ADL info from {0} HI (InvalidOperationException). Please send this log to App Team and tag it with Defect 1247187.", hi.Side);
					await LogError("Failed to get ADL data", ex);
					info = null;
				}
				catch (Exception ex)
				{
					await LogError("Failed to get ADL data", ex);
					info = null;
				}

				// Data needs at least two bytes and a nonzero timestamp. For example, a one-byte
				// ADLData array causes a retry.
				if ((info == null) || (info.ADLData == null) || (info.ADLData.Length < 2) || (info.Timestamp == 0))
				{
					logger.Trace("No valid ADL info received from {0} HI", hi.Side);
					ResetTimer(sendAdlTimer, RetryTimeout);
					return false;
				}
			}

			// The connected list is read again after the awaits. An instrument that connected
			// during the reads makes the counts differ, and the send is postponed.
			if (dict.Count != HearingModel.LiveHearingSystem.GetConnectedHearingInstruments().Count)
			{
				logger.Trace("Mismatched HI connected count, skipping sending ADL data");
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			try
			{
				logger.Trace("Sending ADL data for {0} HIs", dict.Count);
				await cm.ADL.SendADLInfoAsync(dict.Keys.ToArray(), dict.Values.ToArray());
			}
			catch (Exception ex)
			{
				await LogError("Failed to send ADL data", ex);

				// Rethrowing skips the retry scheduling below, so the caller becomes responsible
				// for a retry.
				if (throwOnError)
					throw;

				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decides between sending now and waiting. For example, with a 24-hour interval and a last
		/// sync 20 hours ago the timer is set to 4 hours, while a sync 25 hours ago gives -1 hour
		/// and sends at once.
		/// </summary>
		public void SendADLDataIfNeeded()
		{
			string lastSyncDateString = settingsManager.GetUserSettingAsString(LastSyncDataSettingsKey);
			logger.Trace("Read last sync date: {0}", lastSyncDateString);

			// A blank setting leaves any existing lastSyncDate in place.
			if (!string.IsNullOrWhiteSpace(lastSyncDateString))
				lastSyncDate = DateTime.ParseExact(lastSyncDateString, LastSyncDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

			if (!lastSyncDate.HasValue)
			{
				logger.Trace("No last sync date, firing timer");
				SendAdlTimer_timerExpired(null, null);
				return;
			}

			// Delay until (syncInterval - (currDate - lastSyncDate)) is zero
			TimeSpan startInterval = AdlInterval - (DateTime.UtcNow - lastSyncDate.Value);
			logger.Trace("Start interval determined to be {0}", startInterval);

			// Zero or negative remaining time means the interval has already elapsed.
			if (startInterval.Ticks < 1) // time's up now
			{
				logger.Trace("Time's up, firing timer");
				SendAdlTimer_timerExpired(null, null);
			}
			else
			{
				ResetTimer(sendAdlTimer, startInterval);
			}
		}

		/// <summary>
		/// The log manager is fetched asynchronously each time an error is recorded.
		/// </summary>
		private async Task LogError(string message, Exception error)
		{
			var logManager = (await Singleton.Get<LogManager>());
			logManager.LogError(error, MessageLevel.Error, LogSource.Gandalf, message);
		}

		/// <summary>
		/// Stops both the caller's timer and the current one before creating a fresh timer, so only
		/// one subscription stays active.
		/// </summary>
		private void ResetTimer(Timer oldTimer, TimeSpan interval)
		{
			oldTimer?.StopTimer();
			sendAdlTimer?.StopTimer();
			sendAdlTimer = new Timer(interval);
			sendAdlTimer.timerExpired += SendAdlTimer_timerExpired;
			sendAdlTimer.StartTimer();
		}

		private void CloudAvailabilityChangedHandler(ICloudManager cm)
		{
			logger.Trace("Cloud availability changed, checking if we can send ADL data…");

			// Sending resumes only when data logging is allowed, not just when availability
			// changes.
			if (cm.Consent.CloudAvailability.CanLogData)
			{
				logger.Trace("Cloud now available, will attempt to send ADL data…");
				// Stops further forwarding until SendADLDataAsync finds the cloud unavailable
				// again.
				cmMonitor.HandleChanges = false; // If we have hooked into CloudAvailabilityChanged, unsubscribe so we can send ADL data

				// A one-second timer sends soon, outside the event callback.
				ResetTimer(sendAdlTimer, TimeSpan.FromSeconds(1));
			}
		}

		/// <summary>
		/// Returns false and schedules a retry if any connected instrument matches. With no
		/// connected instruments it returns true.
		/// </summary>
		bool CheckConnectedHearingInstruments(IHearingModel hearingModel, Func<IHearingInstrument, bool> predicate, string debugMessage)
		{
			if (hearingModel.LiveHearingSystem.GetConnectedHearingInstruments().Any(predicate))
			{
				logger.Trace(debugMessage);
				ResetTimer(sendAdlTimer, RetryTimeout);
				return false;
			}
			return true;
		}

		private CloudAvailabilityMonitor cmMonitor;

		/// <summary>
		/// Wraps the cloud manager's availability event so that forwarding can be switched on and
		/// off without unsubscribing. HandleChanges starts as false.
		/// </summary>
		private class CloudAvailabilityMonitor
		{
			public CloudAvailabilityMonitor(ICloudManager cm, Action<ICloudManager> changedAction)
			{
				ChangedAction = changedAction;
				Cm = cm;
				// With a null manager nothing is subscribed and ChangedAction is never invoked.
				if (cm != null)
					cm.CloudAvailabilityChanged += CloudAvailabilityChangedHandler;
			}

			public ICloudManager Cm { get; }
			public Action<ICloudManager> ChangedAction { get; }
			public bool HandleChanges { get; set; }
			
			void CloudAvailabilityChangedHandler(object sender, EventArgs e)
			{
				if (HandleChanges && ChangedAction != null)
					ChangedAction?.Invoke(Cm);
			}
		}
	}
}
