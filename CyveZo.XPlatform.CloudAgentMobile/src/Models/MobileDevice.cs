using System.Net.Http;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// Mobile device
	/// </summary>
	public class MobileDevice
	{
		/// <summary>
		/// Device id
		/// </summary>
		public string DeviceID { get; set; }

		/// <summary>
		/// Phone type
		/// </summary>
		public string DeviceType { get; set; }

		/// <summary>
		/// Model
		/// </summary>
		public string Model { get; set; }

		/// <summary>
		/// Mobile app/device push notification handle
		/// </summary>
		public string PNSHandle { get; set; }

		/// <summary>
		/// Mobile app/device VOIP push notification handle
		/// </summary>
		public string VOIPPNSHandle { get; set; }

		/// <summary>
		/// OS version
		/// </summary>
		public string OSVersion { get; set; }

		/// <summary>
		/// Language
		/// </summary>
		public string Language { get; set; }

		/// <summary>
		/// Platform
		/// </summary>
		public Platform Platform { get; set; }

		/// <summary>
		/// Manufacturer
		/// </summary>
		public string Manufacturer { get; set; }

		/// <summary>
		/// Package id
		/// </summary>
		public string PackageId { get; set; }

		/// <summary>
		/// Push notification enabled
		/// </summary>
		public bool? IsVOIPNotificationEnabled { get; set; }

		/// <summary>
		/// AppVersion
		/// </summary>
		public string AppVersion { get; set; }

		/// <summary>
		/// NotificationPlatform
		/// </summary>
		public string NotificationPlatform { get; set; }

		/// <summary>
		/// NotificationUserId
		/// </summary>
		public string NotificationUserId { get; set; }
	}

	/// <summary>
	/// Mobile device with Hearing instruments
	/// </summary>
	public class MobileDeviceWithHearingInstruments : MobileDevice
	{
		/// <summary>
		/// A public field, unlike the properties on MobileDevice.
		/// </summary>
		public System.Collections.Generic.List<CloudCommonData.Models.HearingInstrumentDataModel> HearingInstruments;
	}
}
