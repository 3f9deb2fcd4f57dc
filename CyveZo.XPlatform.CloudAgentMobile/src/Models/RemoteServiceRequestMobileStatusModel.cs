using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// RSR Poll (Mobile only)
	/// </summary>
	public class RemoteServiceRequestMobileStatusModel
	{
		/// <summary>
		/// RSR ID for which the status needs to be polled from server
		/// </summary>
		public string RSRID { get; set; }

		/// <summary>
		/// RSR status at dispenser end
		/// </summary>
		public RSRStatus RSRStatus { get; set; }

		/// <summary>
		/// RSR Package
		/// </summary>
		public string RSRPackage { get; set; }

		/// <summary>
		/// Predefined or custom message configured by the dispenser
		/// </summary>
		public string DispenserMsg { get; set; }
	}
}
