namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models
{
	#region TeleAudiologyConnectionError

	/// <summary>
	/// Connection error
	/// </summary>
	public class TeleAudiologyConnectionError
	{
		#region Properties
		/// <summary>
		/// Right side hearing instrument ID
		/// </summary>
		public string RightHIID { get; set; }

		/// <summary>
		/// Right side BT address
		/// </summary>
		public string RightBTAddress { get; set; }

		/// <summary>
		/// Left side hearing instrument ID
		/// </summary>
		public string LeftHIID { get; set; }

		/// <summary>
		/// Left side BT address
		/// </summary>
		public string LeftBTAddress { get; set; }

		/// <summary>
		/// Session ID
		/// </summary>
		public string SessionID { get; set; }

		/// <summary>
		/// Connection ID
		/// </summary>
		public string ConnectionID { get; set; }

		/// <summary>
		/// Error code
		/// </summary>
		public string ErrorCode { get; set; }

		/// <summary>
		/// Error description
		/// </summary>
		public string ErrorDescription { get; set; }
		#endregion Properties
	} 
	#endregion
}
