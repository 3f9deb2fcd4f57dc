/*
 * Event payload types for location, last-known-location, error, position and connectivity
 * notifications; each carries only settable properties and no behaviour.
 */
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;
using Model;
using Common;
using System;

namespace Gandalf.Location
{
	#region Event Args	//LocationManager and AppFlow
	public class LocationChangedEventArgs : EventArgs
	{
		public GeofenceLocation Location { get; set; }
	}

	public class LastKnownLocationChangedEventArgs : EventArgs
	{
		public IHearingInstrument HI { get; set; }
	}

	public class ErrorChangedEventArgs : EventArgs
	{
		public string Status { get; set; }
	}

	public class PositionChangedEventArgs : EventArgs
	{
		public Position Position { get; set; }
	}
	/// <summary>
	/// Carries both a connectivity flag and a geofence location in one payload.
	/// </summary>
	public class ConnectivityChangedEventArgs : EventArgs
	{
		public bool IsConnected { get; set; }

		public GeofenceLocation Location { get; set; }
	}

	#endregion
}
