namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	#region HiChallengeModel
	/// <summary>
	/// Hi Challenge details
	/// </summary>
	public class HiChallengeModel
	{
		/// <summary>
		/// Hearing instrument ID
		/// </summary>
		public string HIID { get; set; }

		/// <summary>
		/// Challenge
		/// </summary>
		public string Challenge { get; set; }
	} 
	#endregion
}
