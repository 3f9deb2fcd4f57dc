/*
 * Receives geofence plugin callbacks and forwards region transitions, errors and location updates
 * to the ILocationManager singleton. Each forwarded callback is queued onto the main thread
 * through the MvvmCross dispatcher. The location manager is resolved lazily, so building the
 * listener does not need it registered yet. The dispatcher is looked up again on every callback.
 * Monitoring start and stop callbacks are only traced.
 */
using System;
using Common.Logging;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;

namespace Gandalf.Location
{
	public class CrossGeofenceListener : IGeofenceListener
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CrossGeofenceListener>();

		/// <summary>
		/// Mvx.GetSingleton runs on the first read of Value, not when the listener is constructed.
		/// </summary>
		private Lazy<ILocationManager> locationManagerLazy = new Lazy<ILocationManager>(() =>
			Mvx.GetSingleton<ILocationManager>()
		);

		public CrossGeofenceListener()
		{
			this.Init();
		}

		private void Init()
		{
			// This sets a static, plugin-wide priority, so it applies to all geofence monitoring
			// in the process, not only to this listener.
			CrossGeofence.GeofencePriority = GeofencePriority.BalancedPower;
		}

		public IMvxMainThreadDispatcher MvxDispatcher
		{
			get
			{
				// TryResolve leaves d null when no dispatcher is registered; the callers' ?. then
				// drops the callback without forwarding it.
				Mvx.TryResolve(out IMvxMainThreadDispatcher d);
				return d;
			}
		}

		public ILocationManager LocationManager
		{
			get
			{
				try
				{
					return locationManagerLazy.Value;
				}
				catch (Exception ex)
				{
					logger.Error(ex, "locationManagerLazy: {0} - locationManagerLazy.Value {1}",
					             locationManagerLazy, locationManagerLazy.Value);
				}

				return locationManagerLazy.Value;
			}
		}

		public void OnMonitoringStarted(string identifier)
		{
			logger.Trace($"Monitoring Region {identifier}");
		}

		public void OnMonitoringStopped()
		{
			logger.Trace("OnMonitoringStopped");
		}

		public void OnMonitoringStopped(string identifier)
		{
			logger.Trace("OnMonitoringStopped : {0}", identifier);
		}

		public void OnRegionStateChanged(GeofenceResult result)
		{
			this.MvxDispatcher?.RequestMainThreadAction(() =>
			{
				logger.Trace("Listener OnRegionStateChanged ID: {0} - transition {1}", result.RegionId, result.Transition);
				this.LocationManager.GeoRegionStateChanged(result);
			
			}, true);
		}

		public void OnError(string error)
		{
			this.MvxDispatcher?.RequestMainThreadAction(() =>
			{
				logger.Trace("OnError : {0}", error);
				this.LocationManager.GeoErrorChanged(error);
			}, true);
		}

		public void OnLocationChanged(GeofenceLocation location)
		{
			this.MvxDispatcher?.RequestMainThreadAction(() =>
			{
				// The null check runs inside the dispatched action, so a null location is only
				// traced and never reaches the location manager.
				if (location == null)
				{
					logger.Trace("Listener OnLocationChanged : Location == null");
					return;
				}

				logger.Trace("Listener OnLocationChanged : {0} - {1}", location.Latitude, location.Longitude);
				this.LocationManager.GeoLocationChanged(location);

			}, true);
		}

		public void OnAppStarted()
		{
		}
	}
}
