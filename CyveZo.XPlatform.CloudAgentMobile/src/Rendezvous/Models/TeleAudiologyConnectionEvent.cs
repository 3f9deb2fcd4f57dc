using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
	/// <summary>
	/// Session Event
	/// </summary>
	public class TeleAudiologyConnectionEvent
	{
		/// <summary>
		/// Session ID
		/// </summary>
		public string SessionID { get; set; }

		/// <summary>
		/// Device ID
		/// </summary>
		public string DeviceID { get; set; }

		/// <summary>
		/// Specify the connection status
		/// </summary>
		public TAAppConnectionStatus Status { get; set; }

		/// <summary>
		/// Rejected reason
		/// </summary>
		public TAAppRejectedReasonCode RejectedReason { get; set; }

		/// <summary>
		/// Hearing instrument list
		/// </summary>
		public List<HIDataModel> HearingInstruments { get; set; }
	}
}
