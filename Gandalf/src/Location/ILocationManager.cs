using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using Plugin.Connectivity.Abstractions;
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Gandalf.Location
{
	/// <summary>
	/// Location manager interface for accessing all device location related functionality.
	/// </summary>
	public interface ILocationManager
	{
		/// <summary>
		/// Events for location, geofence, position and connectivity changes; listeners keep to
		/// these rather than the plugins.
		/// </summary>
		event EventHandler<LastKnownLocationChangedEventArgs> LastKnownLocationChanged;
		event EventHandler<ErrorChangedEventArgs> ErrorChanged;
		event EventHandler<PositionChangedEventArgs> PositionChanged;
		event EventHandler<LocationChangedEventArgs> LocationChanged;
		event EventHandler<ConnectivityChangedEventArgs> ConnectionChangedChanged;

		/// <summary>
		/// Gets the locator.
		/// </summary>
		/// <value>The locator.</value>
		IGeolocator Locator { get; }

		/// <summary>
		/// Gets the GeoFence.
		/// </summary>
		/// <value>The GeoFence.</value>
		IGeofence Fence { get; }

		/// <summary>
		/// Gets the connectivity.
		/// </summary>
		/// <value>The connectivity.</value>
		IConnectivity Connectivity { get; }

		/// <summary>
		/// <returns><c>true</c>, if device has internet connection, <c>false</c> otherwise.</returns>
		bool IsConnected { get; }

		/// <summary>
		/// <returns><c>true</c>, if geolocation is enabled, otherwise <c>false</c>.</returns>
		bool IsGeolocationEnabled { get; }

		/// <summary>
		/// Entry points the platform geofence callbacks call; each turns the plugin result into the
		/// events above.
		/// </summary>
		void GeoRegionStateChanged(GeofenceResult e);
		void GeoLocationChanged(GeofenceLocation location);
		void GeoErrorChanged(string error);

		/// <summary>
		/// Creates the geo fence region.
		/// </summary>
		/// <returns>The geo fence region.</returns>
		/// <param name="Id">Identifier.</param>
		/// <param name="latitude">Latitude.</param>
		/// <param name="longitude">Longitude.</param>
		GeofenceCircularRegion CreateGeoFenceregion(int Id, double latitude, double longitude);

		/// <summary>
		/// Starts listening for position changed. Should by used together with StopListening()
		/// </summary>
		void StartListening();

		/// <summary>
		/// Stops listening for position changed. Should by used together with StopListening()
		/// </summary>
		void StopListening();

		/// <summary>
		/// Gets the Current position async that is requested.
		/// </summary>
		/// <returns>The current position.</returns>
		Task<Position> GetPosAsync();

		/// <summary>
		/// Gets all regions already added if any.
		/// </summary>
		/// <returns>The regions.</returns>
		IReadOnlyDictionary<string, GeofenceCircularRegion> GetRegions();

		/// <summary>
		/// Broadcasts the local notifications.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		void BroadcastLocalNotifications(bool status);

		/// <summary>
		/// Stops monitoring a region by given ID.
		/// </summary>
		/// <param name="ID">ID of the region, which we want to stop monitoring.</param>
		void StopMonitoring(string ID);

		/// <summary>
		/// Starts monitoring all regions given async.
		/// </summary>
		/// <param name="regions">Regions.</param>
		void StartMonitoringAllRegions(GeofenceCircularRegion[] regions);

		/// <summary>
		/// Starts monitoring only one given region async.
		/// </summary>
		/// <param name="region">Region.</param>
		void StartMonitoringRegion(GeofenceCircularRegion region);

		/// <summary>
		/// Stops monitoring all of the added regions if any.
		/// </summary>
		void StopMonitoringAllRegions();

		/// <summary>
		/// Changes the setting for the last know location
		/// </summary>
		/// <param name="hi"></param>
		void ChangeLastKnown(IHearingInstrument hi);

		/// <summary>
		/// Gets the last known location.
		/// </summary>
		/// <returns>The last known location.</returns>
		GeofenceLocation GetLastKnownLocation();

		/// <summary>
		/// Distances the between the given two locations.
		/// </summary>
		/// <returns>The between.</returns>
		/// <param name="locationA">Location a.</param>
		/// <param name="locationB">Location b.</param>
		float GetDistanceBetween(Position locationA, Position locationB);

		/// <summary>
		/// Gets a value indicating whether this instance is currently
		/// Monitoring assigned regions.
		/// </summary>
		/// <returns><c>true</c> if this instance is monitoring; otherwise, <c>false</c>.</returns>
		bool IsMonitoring();
	}
}
