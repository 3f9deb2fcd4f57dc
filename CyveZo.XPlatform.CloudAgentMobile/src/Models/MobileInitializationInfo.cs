using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// Mobile initialization info
	/// </summary>
	public class MobileInitializationInfo
	{
		/// <summary>
		/// GlobalROSIndicator
		/// </summary>
		public bool GlobalROSIndicator { get; set; }

		/// <summary>
		/// GlobalRFUIndicator
		/// </summary>
		public bool GlobalRFUIndicator { get; set; }

		/// <summary>
		/// list of Hearing instruments
		/// </summary>
		public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

		/// <summary>
		/// Latest consent
		/// </summary>
		public ConsentModel Consent { get; set; }
	}
}
