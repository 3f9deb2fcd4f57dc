/*
 * Declares the low-level contract for calling the cloud service on behalf of a pair of hearing
 * instruments. It covers licensing and agent initialization, then feature calls for consent,
 * usage, remote fine-tuning, remote service requests, firmware updates, instrument messages, live
 * assistance and factory reset. Most calls take the right and left instrument models as separate
 * arguments, so one call covers both ears. Results come back as tasks of bool, string or typed
 * models. IsCloudAgentInitialized exposes initialization state to callers. The interface extends
 * IDisposable, so whoever obtains an agent from ICloudAgentCreator must dispose it.
 */
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// Unlike the public ICloud* interfaces in this namespace, this one has default internal
    /// accessibility, so only this assembly can use it.
    /// </summary>
    interface ICloudAgent : IDisposable
    {
        bool IsCloudAgentInitialized { get; }

        string EndpointDiscoveryServiceUri { get; }

        string CloudEnvironment { get; }

        string CountryCode { get; }

        /// <summary>
        /// This is the only property with a setter, so the holder of an agent can replace the
        /// regional endpoint after creation.
        /// </summary>
        ServiceEndpoint RegionalEndpoint { get; set; }

        /// <summary>
        /// A plain EventHandler carries no data, so subscribers learn only that revocation
        /// happened.
        /// </summary>
        event EventHandler LicenseRevoked;

        /// <summary>
        /// GetClientLicenseAsync turns a request model into a license string. Both initialize
        /// methods consume that string: one reports success as a bool and the other returns a
        /// Token.
        /// </summary>
        Task<string> GetClientLicenseAsync(XPlatform.CloudAgentMobile.Models.AppLicenseRequestModel request);

        Task<bool> InitializeAgentAsync(string licenseString);

        Task<XPlatform.CloudCommonData.Token> InitializeAgentAsyncForTokenAsync(string licenseString);

        /// <summary>
        /// The trailing identifiers default to null, so callers can omit any they do not have.
        /// </summary>
        Task<CyveZo.XPlatform.CloudAgentMobile.Models.MobileInitializationInfo> GetInitializationInfoAsync(
            HearingInstrumentDataModel hiModelRight,
            HearingInstrumentDataModel hiModelLeft,
            string deviceId = null,
            string hcpUserId = null,
            string storeId = null,
            string fswPatientGUID = null);

        /// <summary>
        /// Takes the current license string and returns a license string.
        /// </summary>
        Task<string> RenewClientLicenseAsync(string licenseString);

        Task<bool> UpdateLanguageAsync(
            string deviceId,
            string language);

        Task<bool> SubmitDhrDataAsync(string serializedContent);

        /// <summary>
        /// Usage is requested for both instruments over the from–to range for one device.
        /// </summary>
        Task<XPlatform.CloudAgentMobile.Models.MyUsageCollection> GetMyUsageAsync(
            HearingInstrumentDataModel right,
            HearingInstrumentDataModel left,
            DateTime from,
            DateTime to,
            string deviceId);

        Task<bool> SubmitMyUsageAsync(string serializedContent);

        /// <summary>
        /// includeRsrPackage defaults to false, so the package is only requested when a caller asks
        /// for it.
        /// </summary>
        Task<XPlatform.CloudAgentMobile.Models.RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(
            string rsrId,
            string hiid,
            string btAddress,
            bool includeRsrPackage = false);

        /// <summary>
        /// The status type is the fully qualified CloudCommonData RFTStatus. A bare RFTStatus here
        /// would resolve to the CyveZo.App.Cloud enum of the same name.
        /// </summary>
        Task<bool> UpdateRemoteFineTuningStatusAsync(
            string rftId,
            XPlatform.CloudCommonData.RFTStatus cloudStatus,
            HearingInstrumentDataModel hiR,
            HearingInstrumentDataModel hiL);

        Task<bool> UpdateRemoteFineTuningIndicatorAsync(string hiid, string btAddress, bool rftIndicator, string patientId);

        Task<System.Collections.Generic.List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(
            HearingInstrumentDataModel right,
            HearingInstrumentDataModel left);

        Task<string> GetRemoteFineTuningPackageAsync(
            string rftId,
            HearingInstrumentDataModel right,
            HearingInstrumentDataModel left);

        Task<string> GetRemoteFineTuningDispenserMessageAsync(
            string rftId,
            HearingInstrumentDataModel hi);

        Task<System.Collections.Generic.List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(
            HearingInstrumentDataModel right,
            HearingInstrumentDataModel left);

        /// <summary>
        /// Despite the missing Async suffix, this returns a Task and must be awaited like the
        /// others.
        /// </summary>
        Task<System.Collections.Generic.List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackages(
            HearingInstrumentDataModel right,
            HearingInstrumentDataModel left);

        Task<bool> SubmitAdlDataAsync(string adlData);

        Task<string> SubmitRemoteServiceRequestAsync(string pkgString);

        Task<bool> IsRemoteOptimizationServiceAvailableAsync();

        Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hi);

        /// <summary>
        /// Takes the same model type as RegisterMobileDeviceAsync, but returns only a bool instead
        /// of a string.
        /// </summary>
        Task<bool> RegisterMobileDeviceWithHIAsync(XPlatform.CloudAgentMobile.Models.MobileDeviceWithHearingInstruments info);

        Task<bool> UpdateCochlearPairingInformationAsync(CochlearPairingInfoModel info);

        /// <summary>
        /// The challenge string returned here pairs with ValidateHIChallengeAsync, which takes a
        /// HiChallengeModel as the response.
        /// </summary>
        Task<string> GetHearingInstrumentsChallengeAsync();

        Task<bool> ValidateHIChallengeAsync(XPlatform.CloudAgentMobile.Models.HiChallengeModel challengeResponse);

        Task<string> RegisterMobileDeviceAsync(XPlatform.CloudAgentMobile.Models.MobileDeviceWithHearingInstruments device);

        Task<bool> UpdateMobileDeviceAsync(XPlatform.CloudAgentMobile.Models.MobileDevice mobileDevice);
      
        Task<bool> UpdatePNSHandleAsync(XPlatform.CloudAgentMobile.Models.MobileDevice mobileDevice); 

        Task<ConsentModel> GetLatestConsentAsync(
            string language,
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft,
            string deviceId,
            string hcpUserId,
            string storeId);

        Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceId, HearingInstrumentDataModel hi);

        Task<ConsentModel> GetPatientConsentStatusAsync(string deviceId, HearingInstrumentDataModel hi);

        /// <summary>
        /// Returns a PatientModel rather than a bool. isNoahPatient and fswPatientId are nullable
        /// so callers can leave them unset.
        /// </summary>
        Task<XPlatform.CloudAgentMobile.Models.PatientModel> SubmitPatientConsent(
            string patientFirstName,
            string patientLastName,
            string consentId,
            XPlatform.CloudCommonData.ConsentStatus status,
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft,
            string deviceId,
            string language,
            string optionalConsent,
            string hcpUserId,
            string storeId,
            string fswPatientGUID,
            bool? isNoahPatient,
            long? fswPatientId);

        Task<bool> UpdatePatientConsentAsync(
            string consentId,
            XPlatform.CloudCommonData.ConsentStatus status,
            string deviceId,
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft);

        Task<bool> UpdateOptionalConsentAsync(
            string consentId,
            string optionalConsent,
            string deviceId,
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft);

        Task<System.Collections.Generic.List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync(
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft,
            string deviceId);

        Task<RemoteFirmwareUpdateDataModel> GetRfuDataAsync(string rfuId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft);

        Task<bool> UpdateRfuStatusAsync(
            RemoteFirmwareUpdateDataModel newStatus);

        Task<System.Collections.Generic.List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(
            string languageCode,
            string firmwareVersion,
            HearingInstrumentDataModel hiRight,
            HearingInstrumentDataModel hiLeft);

        Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync();

        Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hi);

        /// <summary>
        /// Both rating methods take the left instrument first, unlike most other methods here, so
        /// argument order must be checked when calling them.
        /// </summary>
        Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight);

        Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight, RemoteFineTuningRatingsModel remoteFineTuningRatingsModel);

        Task<bool> IsTeleAudiologyEnabled(HearingInstrumentDataModel hi);

        Task<bool> SaveTransducerDetailsAsync(string remoteContentPackage);

        /// <summary>
        /// Identifiers and Bluetooth addresses are passed as strings, right pair before left pair.
        /// </summary>
        Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress);

        Task<XPlatform.CloudCommonData.ModelData.TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(
            string sessionID, HIDataModel rightHI, HIDataModel leftHI);

        Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent);

        Task<HIMessageCollection> GetHIMessages(HIMessageModel hiMessageModel);

        Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMessageStatusModel);

        Task<bool> HIFactoryResetAsync(
            HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI);

        /// <summary>
        /// Returns a Task despite the missing Async suffix.
        /// </summary>
        Task<bool> UploadSelfFittingData(string selfFittingData);

    }
}
