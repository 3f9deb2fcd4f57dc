/*
 * Wraps the static CloudAgent, TransducerAgent and RendezvousAgent calls behind an ICloudAgent
 * instance built from a CloudManager. InitCloudAgentAsync must run first: it sets the base URI and
 * request headers, loads the licence and token stored for that URI, requests a licence from the
 * paired hearing instruments if none is stored, and then fetches or reapplies the token. After
 * that, each request method passes its agent call as an expression to HandleCloudCall.
 * HandleCloudCall checks the network, sends one request at a time, logs the request and result,
 * and maps service error codes to a retry, an event, a default value or an exception. Licence and
 * token changes are persisted per base URI through the property setters, and CloudAgent
 * token-change events flow back into Token until Dispose unsubscribes.
 */
using Cloud.Extensions;
using Common;
using Common.Extensions;
using Common.Logging;
using Model.Configuration;
using Model.Consent;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Transducer;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Model;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using GroupOfPairedHI = CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models.HIDataModelCollection;

namespace Cloud
{
    /// <summary>
    /// Dispose(true) removes the token-change subscription; the finalizer path only marks the
    /// instance disposed.
    /// </summary>
    internal class CAWrapper : ICloudAgent, IDisposable
    {
        #region Members

        /// <summary>
        /// Guards InitCloudAgentAsync against running twice. It is set together with
        /// IsCloudAgentInitialized once the licence step has succeeded.
        /// </summary>
        private bool _cloudAgentInitialized;
        /// <summary>
        /// Taken only by UpdateRemoteFineTuningStatusAsync and held around its whole
        /// HandleCloudCall, so _cloudCallLock is always taken inside it, never the other way round.
        /// </summary>
        private readonly AsyncLock _updateRFTLock = new AsyncLock();
        /// <summary>
        /// Serializes the actual agent invocations in HandleCloudCall; the token refresh after
        /// SEC_05 takes it again through its own HandleCloudCall.
        /// </summary>
        private readonly AsyncLock _cloudCallLock = new AsyncLock();
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CAWrapper>();

        /// <summary>
        /// Backing fields are assigned directly during initialization so values just read from
        /// persistence are not written back; every other assignment goes through the properties,
        /// which persist.
        /// </summary>
        private string _licenseString;
        private Token _token;
        private readonly CloudManager _cloudManager;

        /// <summary>
        /// Created only in InitCloudAgentAsync, so GetHearingInstrumentsChallengeAsync requires
        /// initialization to have run.
        /// </summary>
        private CloudTimeExpiredCache<string> _challengeCache;

        #endregion Members

        #region ICloudAgent Implementation

        /// <summary>
        /// The CloudManager supplies the persistence store, the hearing model, the network monitor
        /// and the registration info this class reads.
        /// </summary>
        internal CAWrapper(CloudManager cloudManager)
        {
            _cloudManager = cloudManager;
        }

        /// <summary>
        /// Raised from HandleCloudCall when a response carries SEC_07, just before the original
        /// exception is rethrown.
        /// </summary>
        public event EventHandler LicenseRevoked;

        /// <summary>
        /// Calls Dispose(false), which does not touch the CloudAgent event.
        /// </summary>
        ~CAWrapper()
        {
            Dispose(false);
        }

        public bool IsCloudAgentInitialized { get; private set; }

        /// <summary>
        /// Assigned during initialization and used as the key under which licence and token are
        /// persisted.
        /// </summary>
        public string CloudBaseURI { get; private set; }

        public string LicenseString
        {
            get => _licenseString;
            set
            {
                // String inequality is by value, so assigning an equal licence string performs no
                // persistence write.
                if (value != _licenseString)
                {
                    _licenseString = value;
                    _cloudManager.PersistenceManager.SetLicense(CloudBaseURI, _licenseString);
                }
            }
        }

        public Token Token
        {
            get => _token;
            set
            {
                // Comparison is by reference, so a new Token instance with identical contents is
                // still persisted.
                if (!ReferenceEquals(_token, value))
                {
                    _token = value;
                    _cloudManager.PersistenceManager.SetToken(CloudBaseURI, _token);
                }
            }
        }

        public async Task<ICloudAgent> InitCloudAgentAsync(ConfigurationData configuration)
        {
            // The CloudUrl null check runs before the already-initialized check, so a null URL
            // throws even on an initialized instance.
            var cloudUrl = configuration.CloudUrl ?? throw new ArgumentNullException(nameof(ConfigurationData.CloudUrl));

            // An initialized instance returns itself unchanged, even when the new configuration
            // has a different CloudUrl or subscription key.
            if (_cloudAgentInitialized)
            {
                logger.Info("CAWrapper already initialized");
                return this;
            }

            logger.Info("CAWrapper Initializing with URI {0}", cloudUrl);

            // The agent's base URI and headers are set before CloudBaseURI is assigned, so the
            // headers reflect the registration info available at this moment.
            CloudAgent.SetBaseURI(configuration.CloudUrl, SetBaseURIHeader(), configuration.SubscriptionKey);

            CloudBaseURI = cloudUrl;
            _licenseString = _cloudManager.PersistenceManager.GetLicense(CloudBaseURI);
            _token = _cloudManager.PersistenceManager.GetToken(CloudBaseURI);

            _challengeCache = new CloudTimeExpiredCache<string>(TimeSpan.FromMinutes(5));
            try
            {
                // A licence is requested only when none is stored for this URI; OfType keeps only
                // paired instruments that are HearingInstrument instances, and assigning
                // LicenseString persists the result.
                if (string.IsNullOrEmpty(_licenseString))
                {
                    var dataModel = new AppLicenseRequestModel
                    {
                        HearingInstruments = _cloudManager.HearingModel.LiveHearingSystem.GetPairedHearingInstruments()
                                                .OfType<HearingInstrument>()
                                                .Select(hi => hi.ToHIDataModel())
                                                .ToList()
                    };
                    LicenseString = await GetClientLicenseAsync(dataModel);
                }

                _cloudAgentInitialized = true;
                IsCloudAgentInitialized = true;

                // Subscribed before the token step, so a token that CloudAgent replaces during the
                // fetch below is also stored through the handler.
                CloudAgent.OnTokenChanged += CloudAgent_OnTokenChanged;

                // Without a stored token one is fetched with the licence and persisted through the
                // setter; a stored token is handed back to CloudAgent instead.
                if (Token is null)
                {
                    Token = await InitializeAgentAsyncForTokenAsync(_licenseString);
                }
                else
                {
                    CloudAgent.SetToken(Token);
                }

                return this;
            }
            catch (TaskCanceledException tcEx)
            {
                // Timeouts surface as TaskCanceledException and are rewrapped with a timeout
                // message; NoNetworkException from HandleCloudCall passes through unwrapped, and
                // anything else becomes a generic CloudException.
                throw new CloudException("Failed to initialize cloud agent: The operation timed out.", tcEx);
            }
            catch (NoNetworkException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CloudException("Failed to initialize cloud agent", ex);
            }
        }

        private void CloudAgent_OnTokenChanged(Token token)
        {
            // Going through the setter persists the new token under CloudBaseURI.
            Token = token;
            logger.Trace("OnTokenChanged new expire date: {0}", token.ExpirationDate);
        }

        /// <summary>
        /// Sends three fixed header names; each value becomes an empty string when no registration
        /// info exists yet.
        /// </summary>
        public Dictionary<string, string> SetBaseURIHeader()
        {
            var applicationContext = _cloudManager.CurrentRegistrationInfo;
            return new Dictionary<string, string>
            {
                { "App_Version", applicationContext != null ? applicationContext.DeviceInfo.AppVersion : "" },
                { "App_Instance", applicationContext != null ? applicationContext.DeviceInfo.AppPackageName : "" },
                { "App_Manufacturer", applicationContext != null ? applicationContext.DeviceInfo.Manufacturer : "" },
            };
        }

        #endregion ICloudAgent Implementation

        #region Private

        /// <summary>
        /// The call is taken as an expression tree rather than a delegate so its method name and
        /// argument values can be logged and the token-fetch call recognised. It is compiled once
        /// here, and that compiled delegate is reused for any retry.
        /// </summary>
        public async Task<T> HandleCloudCall<T>(Expression<Func<Task<T>>> action)
        {
            // No request, log entry or lock happens without a network; callers see
            // NoNetworkException.
            if (!_cloudManager.NetworkMonitor.IsNetworkAvailable)
            {
                logger.Trace("RegisterAppAsync has no internet connection");
                throw new NoNetworkException();
            }

            // If the lambda body is not a single direct method call, the cast yields null and all
            // logging for this call is skipped.
            LogRequest(action.Body as MethodCallExpression);

            var cloudAction = action.Compile();
            var result = default(T);

            try
            {
                // NOTE: we must ensure that only one cloud request travels through here at a time.
                //       in that way we ensure that when we handle security error we only do one request to
                //       re-initialize the cloud agent.
                using (await _cloudCallLock.LockAsync())
                {
                    // If this throws, the using block has already released the lock before the
                    // catch runs, which the nested token fetch below depends on.
                    result = await cloudAction();
                }

                // Results are logged only for successful calls.
                LogResult(action.Body as MethodCallExpression, result);
            }
            catch (ServiceException ex)
            {
                logger.Error(ex, "Error in service call");
                LogException(action.Body as MethodCallExpression, ex);

                // SEC_05 is answered by fetching a fresh token from the stored licence and
                // retrying the call once. A null token rethrows the original error. The token
                // fetch itself goes through HandleCloudCall, so a SEC_05 on that fetch is not
                // handled here.
                if (ex.Errors?.ContainsKey("SEC_05") == true &&
                    (action.Body as MethodCallExpression)?.Method.Name != nameof(CloudAgent.InitializeAgentForTokenAsync))
                {
                    // The lock is free again here, so the token fetch can take it; a SEC_05 from
                    // this fetch skips this branch and, with no other listed code, reaches the
                    // final rethrow.
                    Token = await InitializeAgentAsyncForTokenAsync(_licenseString);
                    if (Token is null)
                    {
                        throw;
                    }
                    // An exception from this retry is thrown inside the catch block and so
                    // propagates to the caller without going through the error mapping again.
                    LogRequest(action.Body as MethodCallExpression);

                    // NOTE: we must ensure that only one cloud request travels through here at a time.
                    //       in that way we ensure that when we handle security error we only do one request to
                    //       re-initialize the cloud agent.
                    using (await _cloudCallLock.LockAsync())
                    {
                        result = await cloudAction();
                    }

                    LogResult(action.Body as MethodCallExpression, result);

                    return result;
                }

                // Checked only when the SEC_05 branch did not return. If renewal yields null or
                // empty, there is no retry and no exception, and the method returns default(T)
                // from the end.
                if (ex.Errors?.ContainsKey("SEC_06") == true)
                {
                    var newLicense = await RenewClientLicenseAsync(_licenseString);
                    if (!string.IsNullOrEmpty(newLicense))
                    {
                        LicenseString = newLicense;
                        LogRequest(action.Body as MethodCallExpression);

                        result = await cloudAction();

                        LogResult(action.Body as MethodCallExpression, result);
                    }
                }
                else if (ex.Errors?.ContainsKey("SEC_07") == true)
                {
                    // Subscribers are notified before the caller sees the exception.
                    LicenseRevoked.Raise(this, EventArgs.Empty);
                    throw;
                }
                else if (ex.Errors?.ContainsKey("RT_2105") == true)
                {
                    // The call is treated as having no result: false for bool, null for reference
                    // types.
                    return default(T);
                }
                else if (ex.Errors?.ContainsKey("SVC_4600") == true ||
                        ex.Errors?.ContainsKey("SVC_4601") == true ||
                        ex.Errors?.ContainsKey("SVC_4602") == true ||
                        ex.Errors?.ContainsKey("SVC_4603") == true ||
                        ex.Errors?.ContainsKey("SVC_4604") == true
                )
                {
                    // result has not been assigned because the call threw, so this also returns
                    // default(T), for example false for a bool call.
                    return result;
                }
                else if (ex.ToConsentException() is ConsentException ce)
                {
                    throw ce;
                }
                else
                    throw;
            }

            return result;
        }

        /// <summary>
        /// The formatting work sits inside the lambda given to LogArgumentDeferred. Each argument
        /// expression is compiled and invoked to read its current value, paired by index with the
        /// parameter name and serialized as JSON. For example, UpdateLanguageAsync("abc", "en")
        /// logs "&gt;&gt;&gt; CloudAgent.UpdateLanguageAsync(deviceId: "abc", language: "en")".
        /// </summary>
        private static void LogRequest(MethodCallExpression expression)
        {
            if (expression?.Method != null)
            {
                logger.Trace(">>> {0}.{1}({2})",
                    expression.Method.DeclaringType.Name,
                    expression.Method.Name,
                    new LogArgumentDeferred(
                        () => string.Join(", ",
                            expression.Arguments
                                .Select(a => Expression.Lambda(a).Compile().DynamicInvoke())
                                .Select((a, i) => $"{expression.Method.GetParameters()[i].Name}: {JsonConvert.SerializeObject(a)}")
                        )
                    )
                );
            }
        }

        /// <summary>
        /// The result is serialized to JSON inside the deferred lambda, using the same name and
        /// method prefix as the request line.
        /// </summary>
        private static void LogResult<T>(MethodCallExpression expression, T result)
        {
            if (expression?.Method != null)
            {
                logger.Trace("<<< {0}.{1}(Result: {2})",
                    expression.Method.DeclaringType.Name,
                    expression.Method.Name,
                    new LogArgumentDeferred(() => JsonConvert.SerializeObject(result))
                );
            }
        }

        /// <summary>
        /// For a ServiceException with errors, each entry is formatted as "(key: value)", so
        /// {SEC_05: expired} gives "(SEC_05: expired)". Without errors, or for any other exception,
        /// the full ToString() output is logged.
        /// </summary>
        private static void LogException(MethodCallExpression expression, Exception exception)
        {
            if (expression?.Method != null)
            {
                logger.Trace("<<< {0}.{1}(Exception: {2})",
                    expression.Method.DeclaringType.Name,
                    expression.Method.Name,
                    new LogArgumentDeferred(
                        () =>
                        {
                            var errors = (exception as ServiceException)?.Errors?.Select(error => $"({error.Key}: {error.Value})") ?? Enumerable.Empty<string>();
                            if (!errors.Any())
                                return exception.ToString();
                            return string.Join(", ", errors);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Result is stored by InitCloudAgentAsync through LicenseString.
        /// </summary>
        public async Task<string> GetClientLicenseAsync(AppLicenseRequestModel request) =>
            await HandleCloudCall(() => CloudAgent.GetClientLicenseAsync(request));

        public async Task<bool> InitializeAgentAsync(string licenseString) =>
            await HandleCloudCall(() => CloudAgent.InitializeAgentAsync(licenseString));

        /// <summary>
        /// Initializes the Cloud Agent.
        /// This will authenticate the client license with the cloud security manager to retrieve an authentication token.
        /// </summary>
        public async Task<Token> InitializeAgentAsyncForTokenAsync(string licenseString) =>
            await HandleCloudCall(() => CloudAgent.InitializeAgentForTokenAsync(licenseString));

        /// <summary>
        /// The licence is UTF-8 encoded and Base64'd before sending, so "ab" becomes bytes 0x61
        /// 0x62 and then "YWI=". Because this conversion sits inside the expression, request
        /// logging evaluates it a second time.
        /// </summary>
        public async Task<string> RenewClientLicenseAsync(string licenseString) =>
            await HandleCloudCall(() => CloudAgent.RenewClientLicenseAsync(Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseString))));

        /// <summary>
        /// The wrappers from here on keep the lambda body as one direct call to a static agent
        /// method, which HandleCloudCall needs for logging and for the SEC_05 name check.
        /// </summary>
        public async Task<bool> UpdateLanguageAsync(string deviceId, string language) =>
            await HandleCloudCall(() => CloudAgent.UpdateLanguageAsync(deviceId, language));

        public async Task<bool> SubmitDhrDataAsync(string serializedContent) =>
            await HandleCloudCall(() => CloudAgent.SubmitDhrDataAsync(serializedContent));

        public async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel right,
                                                                HearingInstrumentDataModel left,
                                                                DateTime from,
                                                                DateTime to,
                                                                string deviceId) =>
            await HandleCloudCall(() => CloudAgent.GetMyUsageAsync(right, left, from, to, deviceId));

        public async Task<bool> SubmitMyUsageAsync(string serializedContent) =>
            await HandleCloudCall(() => CloudAgent.SubmitMyUsageAsync(serializedContent));

        /// <summary>
        /// includeRsrPackage defaults to false, and the agent's fifth parameter is always passed as
        /// null.
        /// </summary>
        public async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage = false) =>
            await HandleCloudCall(() => CloudAgent.GetRemoteServiceRequestCurrentStatusAsync(rsrId, hiid, btAddress, includeRsrPackage, null));

        /// <summary>
        /// Concurrent status updates run one after another, including any token refresh and retry
        /// HandleCloudCall performs for them.
        /// </summary>
        public async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftId, CyveZo.XPlatform.CloudCommonData.RFTStatus cloudStatus, HearingInstrumentDataModel hiR, HearingInstrumentDataModel hiL)
        {
            using (await _updateRFTLock.LockAsync())
            {
                return await HandleCloudCall(() => CloudAgent.UpdateRemoteFineTuningStatusAsync(rftId, cloudStatus, hiR, hiL));
            }
        }

        public async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left) =>
            await HandleCloudCall(() => CloudAgent.GetRemoteServiceRequestsAsync(right, left));

        //RFT

        public async Task<string> GetRemoteFineTuningPackageAsync(string rftId, HearingInstrumentDataModel right, HearingInstrumentDataModel left) =>
            await HandleCloudCall(() => CloudAgent.GetRemoteFineTuningPackageAsync(rftId, right, left));

        public async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftId, HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.GetRemoteFineTuningDispenserMessageAsync(rftId, hi));

        public async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left) =>
            await HandleCloudCall(() => CloudAgent.GetLatestRemoteFineTuningDataAsync(right, left));

        //ADL

        public async Task<bool> SubmitAdlDataAsync(string adlData) =>
            await HandleCloudCall(() => CloudAgent.SubmitAdlDataAsync(adlData));

        //RSR

        public async Task<string> SubmitRemoteServiceRequestAsync(string pkgString) =>
            await HandleCloudCall(() => CloudAgent.SubmitRemoteServiceRequestAsync(pkgString));

        public async Task<bool> IsRemoteOptimizationServiceAvailableAsync() => await HandleCloudCall(() => CloudAgent.IsRemoteOptimizationServiceAvailableAsync());

        public async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hi));

        //Registration
        public async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments info) =>
            await HandleCloudCall(() => CloudAgent.RegisterMobileDeviceWithHIAsync(info));

        public async Task<bool> UpdateCochlearPairingInformationAsync(CochlearPairingInfoModel info) =>
            await HandleCloudCall(() => CloudAgent.UpdateCochlearPairingInformation(info));

        /// <summary>
        /// The outer lambda is a plain delegate handed to _challengeCache's CachedOrExecute with
        /// the five-minute TimeSpan from initialization; the inner HandleCloudCall still performs
        /// the network check, logging and error mapping.
        /// </summary>
        public Task<string> GetHearingInstrumentsChallengeAsync() =>
            _challengeCache.CachedOrExecute(() => HandleCloudCall(() => CloudAgent.GetHearingInstrumentsChallengeAsync()));

        public async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse) =>
            await HandleCloudCall(() => CloudAgent.ValidateHIChallengeAsync(challengeResponse));

        public async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments device) =>
            await HandleCloudCall(() => CloudAgent.RegisterMobileDeviceAsync(device));

        public async Task<bool> UpdateMobileDeviceAsync(MobileDevice mobileDevice) =>
            await HandleCloudCall(() => CloudAgent.UpdateMobileDeviceInfoAsync(mobileDevice));

        public async Task<bool> UpdatePNSHandleAsync(MobileDevice mobileDevice) =>
            await HandleCloudCall(() => CloudAgent.UpdatePNSHandleAsync(mobileDevice));

        public async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceId, string hcpUserId, string storeId, string fswPatientGuid) =>
            await HandleCloudCall(() => CloudAgent.GetInitializationInfoAsync(hiModelRight, hiModelLeft, deviceId, hcpUserId, storeId, fswPatientGuid));

        //Consent
        public async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId) =>
            await HandleCloudCall(() => CloudAgent.GetLatestConsentAsync(language, hiRight, hiLeft, deviceId));

        public async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceId, HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.GetPatientConsentedInfoAsync(deviceId, hi));

        public async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceId, HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.GetPatientConsentStatusAsync(deviceId, hi));

        public async Task<bool> SubmitPatientConsent(string patientName, string consentId, ConsentStatus status, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId, string language, string optionalConsent) =>
            await HandleCloudCall(() => CloudAgent.SubmitPatientConsent(patientName, consentId, status, hiRight, hiLeft, deviceId, language, optionalConsent));

        public async Task<bool> UpdatePatientConsentAsync(string consentId, ConsentStatus status, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft) =>
            await HandleCloudCall(() => CloudAgent.UpdatePatientConsent(consentId, status, deviceId, hiRight, hiLeft));

        public async Task<bool> UpdateOptionalConsentAsync(string consentId, string optionalConsent, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft) =>
            await HandleCloudCall(() => CloudAgent.UpdateOptionalConsentsAsync(consentId, optionalConsent, deviceId, hiRight, hiLeft));


        // RFU
        public async Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId) =>
            await HandleCloudCall(() => CloudAgent.GetRFUHIStatusAsync(hiRight, hiLeft, deviceId));

        /// <summary>
        /// Maps to the agent's DownloadRFUAsync.
        /// </summary>
        public async Task<RemoteFirmwareUpdateDataModel> GetRfuDataAsync(string rfuId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft) =>
            await HandleCloudCall(() => CloudAgent.DownloadRFUAsync(rfuId, hiRight, hiLeft));

        public async Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus) =>
            await HandleCloudCall(() => CloudAgent.UpdateRFUHIStatusAsync(newStatus));

        public async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft) =>
            await HandleCloudCall(() => CloudAgent.GetRFUReleaseNotesAsync(languageCode, firmwareVersion, hiRight, hiLeft));

        public async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync() => await HandleCloudCall(() => CloudAgent.IsRemoteFirmwareUpdateServiceAvailableAsync());

        public async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.CanPerformRemoteFirmwareUpdateOnGivenHIAsync(hi));

        // Fitting Rating

        public async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight) =>
            await HandleCloudCall(() => CloudAgent.GetFittingRatingAsync(hiRight, hiLeft));

        /// <summary>
        /// Both fitting-rating methods take left before right but pass right before left to the
        /// agent.
        /// </summary>
        public async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight,
                                                          RemoteFineTuningRatingsModel remoteFineTuningRatingsModel) =>
            await HandleCloudCall(() => CloudAgent.UpdateFittingRatingAsync(hiRight, hiLeft, remoteFineTuningRatingsModel));

        // TeleKey

        public async Task<bool> IsTeleAudiologyEnabled(HearingInstrumentDataModel hi) =>
            await HandleCloudCall(() => CloudAgent.IsTelekeyEnabledAsync(hi));

        //Transducer

        public async Task<bool> SaveTransducerDetailsAsync(string remoteContentPackage) =>
            await HandleCloudCall(() => TransducerAgent.SaveTransducerDetailsAsync(remoteContentPackage));

        /// <summary>
        /// The return type is the file's alias for the rendezvous HIDataModelCollection.
        /// </summary>
        public async Task<GroupOfPairedHI> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress) =>
            await HandleCloudCall(() => RendezvousAgent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress));

        public async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI) =>
            await HandleCloudCall(() => RendezvousAgent.GetLiveAssistanceSessionStatusAsync(sessionID, rightHI, leftHI));

        public async Task<CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models.TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent) =>
            await HandleCloudCall(() => RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent));
        #endregion Private
        #region IDisposable implementation

        /// <summary>
        /// Makes repeated Dispose calls, and Dispose after the finalizer path, do nothing.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            // The instance needs no finalizer pass once disposed explicitly.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Removing the handler is harmless even if initialization never subscribed it,
                // because removing an absent event handler is a no-op.
                CloudAgent.OnTokenChanged -= CloudAgent_OnTokenChanged;
            }

            _disposed = true;
        }

        #endregion IDisposable implementation
    }
}
