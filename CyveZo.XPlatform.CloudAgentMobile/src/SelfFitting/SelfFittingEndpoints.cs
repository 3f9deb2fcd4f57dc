namespace CyveZo.XPlatform.CloudAgentMobile.SelfFitting
{
	/// <summary>
	/// This class has REST enpoints for SelfFitting
	/// </summary>
	class SelfFittingEndpoints
	{
		/// <summary>
		/// Used to Submit self fitting data to server
		/// </summary>
		internal const string Fitting = "sfs/api/self/fitting";
	}
}
