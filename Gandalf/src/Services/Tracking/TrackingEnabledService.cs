/*
 * Turns the native tracker on only when the build config enables tracking and the user has
 * accepted analytics. It reapplies that whenever the analytics user setting changes.
 */
using System;
using System.Threading.Tasks;
using Persistence;
using CyveZo.App.Tracking;

namespace Gandalf.Services.Tracking
{
	public class TrackingEnabledService : ITrackingEnabledService, IDisposable
	{
		private readonly IPersistenceManager _persistenceManager;
		private readonly INativeTracker _nativeTracker;

		public TrackingEnabledService(IPersistenceManager persistenceManager, INativeTracker tracker)
		{
			_persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
			_nativeTracker = tracker;
			_persistenceManager.OnUserSettingChanged += this.OnUserSettingChanged;

			this.IsAccepted = _persistenceManager.GetUserSettingAsBool("settings.cloud.isAnalyticsAvaliable");
			// The task is not awaited, so construction returns before the native tracker has
			// applied the state.
			this.UpdateTrackingEnabled();
		}

		public void Dispose()
		{
			_persistenceManager.OnUserSettingChanged -= this.OnUserSettingChanged;
		}

		/// <summary>
		/// Only the exact string "1" enables tracking; any other value counts as disabled.
		/// </summary>
		public bool IsEnabled => Resources.CommonConfig.IsTrackingEnabled == "1";

		public bool IsAccepted { get; private set; }

		private async Task UpdateTrackingEnabled()
		{
			await _nativeTracker.SetEnabledAsync(IsEnabled && IsAccepted ? NativeTrackerEnabled.Enabled : NativeTrackerEnabled.Disabled);
		}

		private void OnUserSettingChanged(object sender, Persistence.UserSettingsChangedEventArgs e)
		{
			string key = "settings.cloud.isAnalyticsAvaliable";
			// Deletions and non-bool values leave IsAccepted unchanged, since the as-cast yields
			// null for them.
			if (e.IsDeleted == false && e.PreferenceName == key)
			{
				var isAccepted = e.Value as bool?;
				if (isAccepted != null)
				{
					this.IsAccepted = isAccepted.Value;
					this.UpdateTrackingEnabled();
				}
			}
		}
	}
}
