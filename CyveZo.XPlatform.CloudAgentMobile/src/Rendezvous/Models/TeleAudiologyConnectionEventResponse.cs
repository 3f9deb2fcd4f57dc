using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
	#region TeleAudiologyConnectionEventResponse
	
	/// <summary>
	/// Connection event response
	/// </summary>
	public class TeleAudiologyConnectionEventResponse
	{
		/// <summary>
		/// Specify whether the event is allowed or not
		/// </summary>
		public bool IsEventAllowed { get; set; }

		/// <summary>
		/// If the event is rejected then specify the reasons
		/// </summary>
		public IDictionary<string, string> Reasons { get; set; }
	} 
	#endregion
}
