namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous
{
	/// <summary>
	/// This calss has REST enpoints for Rendezvous
	/// </summary>
	class RDVEndPoints
	{
		#region Rendezvous
		/// <summary>
		/// Used to notify any connection errors
		/// </summary>
		internal const string TeleAudiologySessionError = "rdv/api/session/error";

		/// <summary>
		/// Gets the LA Status
		/// </summary>
		internal const string LiveAssistanceStatus = "rdv/api/hi/la/status";

		/// <summary>
		/// Gets and updates the LA session status
		/// </summary>
		internal const string TeleAudiologySession = "rdv/api/session";
		#endregion Rendezvous
	}
}
