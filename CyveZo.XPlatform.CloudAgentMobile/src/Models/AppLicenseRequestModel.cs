using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// License Request
	/// </summary>
	public class AppLicenseRequestModel : ClientLicenseRequestModel
	{
		/// <summary>
		/// Client ID
		/// </summary>
		public override ClientID ClientID
		{
			// Fixed value: every licence request from this model reports the same client ID,
			// regardless of any setter.
			get { return ClientID.CyveZoLinkApp; }
		}

		/// <summary>
		/// List of Hearing instruments
		/// </summary>
		public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
	}
}
