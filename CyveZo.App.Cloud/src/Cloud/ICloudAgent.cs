/*
 * The internal contract for calls to the cloud service. It covers licensing and agent
 * initialization, mobile-device registration, consent, usage and device-history upload, remote
 * fine-tuning, firmware update, service requests, fitting ratings and live-assistance sessions.
 * Every operation is asynchronous, and most of them identify the user's instruments by taking a
 * right and a left model. ICloudAgentCreator builds instances from a manager and configuration
 * data. Instances are disposable, so their owner releases them when done. The interface itself
 * enforces no order of calls, so whether an operation works before initialization depends on the
 * implementation.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using CyveZo.XPlatform.HardwareExtensions;

namespace Cloud
{
    internal interface ICloudAgent: IDisposable
    {
        bool IsCloudAgentInitialized { get; }
        string CloudBaseURI { get; }

        /// <summary>
        /// This is a plain EventHandler, so subscribers get no details about the revocation and
        /// must query the agent themselves.
        /// </summary>
        event EventHandler LicenseRevoked;

        Task<string> GetClientLicenseAsync(AppLicenseRequestModel request);

        /// <summary>
        /// Both initializers take the same license string. This one returns only a success flag,
        /// and the next one returns a Token.
        /// </summary>
        Task<bool> InitializeAgentAsync(string licenseString);
        Task<Token> InitializeAgentAsyncForTokenAsync(string licenseString);

        /// <summary>
        /// This takes and returns a license string, the same type that GetClientLicenseAsync
        /// produces and the initializers accept.
        /// </summary>
        Task<string> RenewClientLicenseAsync(string licenseString);

        Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceId, string hcpUserId, string storeId, string fswPatientGuid);

        Task<bool> UpdateLanguageAsync(string deviceId, string language);

        Task<bool> SubmitDhrDataAsync(string serializedContent);

        Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left, DateTime from, DateTime to, string deviceId);

        Task<bool> SubmitMyUsageAsync(string serializedContent);

        /// <summary>
        /// When includeRsrPackage is omitted it is false, so the package is requested only when a
        /// caller asks for it.
        /// </summary>
        Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage = false);

        /// <summary>
        /// The library RFTStatus is fully qualified here because namespace Cloud declares its own
        /// RFTStatus enum, and name lookup inside this namespace would pick that one first.
        /// </summary>
        Task<bool> UpdateRemoteFineTuningStatusAsync(string rftId, CyveZo.XPlatform.CloudCommonData.RFTStatus cloudStatus, HearingInstrumentDataModel hiR, HearingInstrumentDataModel hiL);

        Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left);

        Task<string> GetRemoteFineTuningPackageAsync(string rftId, HearingInstrumentDataModel right, HearingInstrumentDataModel left);

        Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftId, HearingInstrumentDataModel hi);

        Task<System.Collections.Generic.List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left);

        Task<bool> SubmitAdlDataAsync(string adlData);

        Task<string> SubmitRemoteServiceRequestAsync(string pkgString);

        Task<bool> IsRemoteOptimizationServiceAvailableAsync();

        Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hi);

        Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments info);

        Task<bool> UpdateCochlearPairingInformationAsync(CochlearPairingInfoModel info);

        Task<string> GetHearingInstrumentsChallengeAsync();

        Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse);

        Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments device);

        Task<bool> UpdateMobileDeviceAsync(MobileDevice mobileDevice);

        Task<bool> UpdatePNSHandleAsync(MobileDevice mobileDevice);

        Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId);

        Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceId, HearingInstrumentDataModel hi);

        Task<ConsentModel> GetPatientConsentStatusAsync(string deviceId, HearingInstrumentDataModel hi);

        /// <summary>
        /// This method has no Async suffix, yet it returns a Task and must be awaited like the
        /// others.
        /// </summary>
        Task<bool> SubmitPatientConsent(string patientName, string consentId, ConsentStatus status, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId, string language, string optionalConsent);

        Task<bool> UpdatePatientConsentAsync(string consentId, ConsentStatus status, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);

        Task<bool> UpdateOptionalConsentAsync(string consentId, string optionalConsent, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);

        Task<System.Collections.Generic.List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId);

        Task<RemoteFirmwareUpdateDataModel> GetRfuDataAsync(string rfuId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);

        Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus);

        Task<System.Collections.Generic.List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);

        Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync();

        Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hi);

        /// <summary>
        /// The parameter order here is left then right, the reverse of most methods in this
        /// interface. Positional callers must swap their arguments to match.
        /// </summary>
        Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight);

        /// <summary>
        /// This is also left then right, as in GetFittingRatingAsync.
        /// </summary>
        Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight, RemoteFineTuningRatingsModel remoteFineTuningRatingsModel);

        /// <summary>
        /// There is no Async suffix, but the result is still a Task&lt;bool&gt; that must be
        /// awaited.
        /// </summary>
        Task<bool> IsTeleAudiologyEnabled(HearingInstrumentDataModel hi);

        Task<bool> SaveTransducerDetailsAsync(string remoteContentPackage);

        /// <summary>
        /// This method identifies the instruments by raw id and Bluetooth address strings, not by
        /// instrument models.
        /// </summary>
        Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress);

        /// <summary>
        /// This takes HIDataModel, a different type from the HearingInstrumentDataModel used
        /// elsewhere in this interface.
        /// </summary>
        Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI);

        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent);
    }
}
