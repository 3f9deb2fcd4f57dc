namespace CyveZo.XPlatform.CloudAgentMobile
{
	#region RestEndPoints

	/// <summary>
	/// This calss has REST enpoints used by the library
	/// </summary>
	class RestEndPoints
	{
		#region Matrix Service Endpoints

		/// <summary>
		/// Remote service request Webservice path
		/// </summary>
		internal const string RemoteServiceRequest = "gnos/api/rsr";

		/// <summary>
		/// Variant of RemoteServiceRequest scoped under the hi segment. Like every path here it is
		/// relative and has no leading slash.
		/// </summary>
		internal const string RemoteServiceRequestWithHis = "gnos/api/hi/rsr";

		/// <summary>
		/// ADL Webservice path
		/// </summary>
		internal const string ADL = "gnos/api/adl";

		/// <summary>
		/// Used to register a device with the cloud
		/// </summary>
		internal const string DeviceRegister = "gnos/api/device/register";

		/// <summary>
		/// Used to register a device and it's Hearing Instruments(HIs) with the cloud
		/// </summary>
		internal const string DeviceRegisterWithHI = "gnos/api/device/hi";

		/// <summary>
		/// DeviceToken Webservice path
		/// </summary>
		internal const string DeviceToken = "gnos/api/device/token";

		/// <summary>
		/// Device history(Mobile only) Webservice path
		/// </summary>
		internal const string DeviceHistoryRecord = "gnos/api/dhr";

		/// <summary>
		/// Mobile Only: This Webservice path gets updated with HI and App usage data
		/// </summary>
		internal const string MyUsage = "gnos/api/myusage";

		/// <summary>
		/// Variant of MyUsage scoped under the hi segment.
		/// </summary>
		internal const string MyUsageBasedOnHis = "gnos/api/hi/myusage";

		/// <summary>
		/// Remote optimization service Webservice path
		/// </summary>
		internal const string RemoteOptimizationService = "gnos/api/ros";

		/// <summary>
		/// Remote firmware update feature Webservice path
		/// </summary>
		internal const string RFUFeatureService = "gnos/api/rfu/feature";

		/// <summary>
		/// Hearing instrument challenge Webservice path
		/// </summary>
		internal const string HiChallenge = "gnos/api/device/challenge";

		/// <summary>
		/// Sub-path of HiChallenge. The validate step is a separate endpoint from fetching the
		/// challenge.
		/// </summary>
		internal const string ValidateHiChallenge = "gnos/api/device/challenge/validate";

		/// <summary>
		/// RFT Webservice path
		/// </summary>
		internal const string RFT = "gnos/api/rft";

		/// <summary>
		/// Sub-path of RFT with its own action segment.
		/// </summary>
		internal const string RFTFirstAndLast = "gnos/api/rft/GetFirstAndLast";

		/// <summary>
		/// Variant of RFT scoped under the hi segment.
		/// </summary>
		internal const string RFTBasedOnHis = "gnos/api/hi/rft";

		/// <summary>
		/// Dispenser Webservice path
		/// </summary>
		internal const string Dispenser = "gnos/api/dispenser";

		/// <summary>
		/// Consent Webservice path
		/// </summary>
		internal const string Consent = "gnos/api/consent";

		/// <summary>
		/// Patient Webservice path
		/// </summary>
		internal const string Patient = "gnos/api/patient";

		/// <summary>
		/// Second version of the Patient path. The original Patient constant still exists alongside
		/// it.
		/// </summary>
		internal const string PatientV2 = "gnos/api/patient/V2";

		/// <summary>
		/// Remote firmware update release notes Webservice path
		/// </summary>
		internal const string RFUReleaseNotes = "gnos/api/rfu";

		/// <summary>
		/// Remote firmware update package Webservice path
		/// </summary>
		internal const string RFUPackage = "gnos/api/rfu/package";

		/// <summary>
		/// Remote firmware update status Webservice path
		/// </summary>
		internal const string RFUStatus = "gnos/api/hi/rfu";

		/// <summary>
		/// System date Webservice path
		/// </summary>
		internal const string SysDate = "gnos/api/dtsvc";

		/// <summary>
		/// Cochlear pairing Webservice path
		/// </summary>
		internal const string CohlearPairing = "gnos/api/hi/cochlearpairing";

		/// <summary>
		/// RFT ratings Webservice path
		/// </summary>
		internal const string RFTRatings = "gnos/api/rft/ratings";

		#endregion


		#region Telekey
		/// <summary>
		/// Telekey endpoint
		/// </summary>
		internal const string Telekey = "gnos/api/telekey";

		#endregion Telekey

		/// <summary>
		/// HIFactoryReset endpoint
		/// </summary>
		internal const string HIFactoryReset = "gnos/api/hi/reset";

		/// <summary>
		/// HIMessage endpoint
		/// </summary>
		internal const string HIMessage = "gnos/api/hi/message";

		/// <summary>
		/// MobileInitializationInfo endpoint
		/// </summary>
		internal const string MobileInitializationInfo = "gnos/api/device/initialize";

		/// <summary>
		/// Fitting endpoint
		/// </summary>
		internal const string Fitting = "gnos/api/self/fitting";

		/// <summary>
		/// The V2 paths below sit beside their unversioned counterparts above. Each version has its
		/// own constant, so callers pick one explicitly.
		/// </summary>
		internal const string DeviceRegisterV2 = "gnos/api/device/registerV2";
		internal const string DeviceRegisterWithHIV2 = "gnos/api/device/hi/V2";
		internal const string RemoteServiceRequestV2 = "gnos/api/rsr/v2";
		internal const string RemoteServiceRequestWithHisV2 = "gnos/api/hi/rsr/v2";
		internal const string ADLV2 = "gnos/api/adl/v2";
		/// <summary>
		/// Unlike the other V2 paths, this one adds an action segment rather than only a version
		/// suffix.
		/// </summary>
		internal const string ConsentV2 = "gnos/api/consent/GetLatestconsentV2";
	}

	#endregion
}
