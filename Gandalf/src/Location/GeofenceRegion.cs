/*
 * Data object describing a circular geofence: its center and radius, per-transition notify and
 * show flags with their messages, persistence, and a stay threshold.
 */
using System;

namespace Gandalf.Location
{
	#region Data Objects
	public class GeofenceRegion
	{
		public string Id { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Radius { get; set; }
		public bool NotifyOnEntry { get; set; }
		public bool NotifyOnStay { get; set; }
		public bool NotifyOnExit { get; set; }
		public string NotificationEntryMessage { get; set; }
		public string NotificationExitMessage { get; set; }
		public string NotificationStayMessage { get; set; }
		public bool Persistent { get; set; }
		public bool ShowNotification { get; set; }
		public bool ShowEntryNotification { get; set; }
		public bool ShowExitNotification { get; set; }
		public bool ShowStayNotification { get; set; }
		/// <summary>
		/// Unlike the other members this is a public field, and it defaults to TimeSpan.Zero.
		/// </summary>
		public TimeSpan StayedInThresholdDuration;
	}
	#endregion

}
