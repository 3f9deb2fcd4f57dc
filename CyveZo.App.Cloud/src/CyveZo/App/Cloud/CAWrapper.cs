using Newtonsoft.Json;
using Polly;
using Polly.CircuitBreaker;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model.Managers;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudAgentMobile.Transducer;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using ServiceException = CyveZo.XPlatform.Helpers.ServiceException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    class CAWrapper : ICloudAgent, IDisposable
    {
        private readonly IPersistenceManager _persistenceManager;
        private readonly IHearingModel _hearingModel;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IDeviceLocaleManager _deviceLocaleManager;
        private bool _cloudAgentInitialized;

        private string _licenseString;
        private Token _token;
        private ServiceEndpoint _regionalEndpoint;

        private CloudTimeExpiredCache<string> _challengeCache;

        private readonly AsyncCircuitBreakerPolicy _circuitBreakerPolicy;
        private bool _disposed;

        public event EventHandler LicenseRevoked;

        private const string DiscoveryEndpointApiVersion = "2021-05-01";
        private const string EndpointName = "urn:gnos:services";
        private const int DurationOfBreakInSeconds = 30; // Duration time before resentting
        private const int ExceptionsAllowedBeforeBreaking = 3; // exceptions allowed before applying policy

        private readonly AsyncLock _updateRFTLock = new AsyncLock();
        private readonly AsyncLock _cloudCallLock = new AsyncLock();

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CAWrapper>();

        internal CAWrapper(IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, IDeviceLocaleManager deviceLocaleManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _networkMonitor = networkMonitor ?? throw new ArgumentNullException(nameof(networkMonitor));
            _deviceLocaleManager = deviceLocaleManager ?? throw new ArgumentNullException(nameof(deviceLocaleManager));
            // Only ServiceExceptions with status 401 count toward the breaker; every other failure
            // passes through without touching its state. After 3 such failures in a row the
            // circuit opens. While it is open, ExecuteAsync throws BrokenCircuitException without
            // calling the cloud. That exception is not a ServiceException, so HandleCloudCall does
            // not catch it and it reaches the caller.
            _circuitBreakerPolicy = Policy.Handle<ServiceException>(e => e.StatusCode == HttpStatusCode.Unauthorized)
                .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking: ExceptionsAllowedBeforeBreaking,
                    durationOfBreak: TimeSpan.FromSeconds(DurationOfBreakInSeconds),
                    onBreak: (exception, @break) =>
                    {
                        Logger.Trace("(onBreak) ---- Exception causing the break: {0} ---- Duration of break: {1}", exception.GetType().Name, @break);
                    },
                    onReset: () =>
                    {
                        Logger.Trace("(onReset)");
                    },
                    onHalfOpen: () =>
                    {
                        Logger.Trace("(onHalfOpen) HalfOpen");
                    });
        }

        /// <summary>
        /// The finalizer passes false so that managed state, including the event subscription, is
        /// not touched during finalization.
        /// </summary>
        ~CAWrapper()
        {
            Dispose(false);
        }

        public bool IsCloudAgentInitialized { get; private set; }
        public string EndpointDiscoveryServiceUri { get; private set; }

        public string CloudEnvironment { get; private set; }

        public string CountryCode { get; private set; }

        /// <summary>
        /// The licence is persisted under the current regional endpoint URL, so RegionalEndpoint
        /// must be set before this setter runs; otherwise accessing EndpointUrl throws. This is why
        /// CheckForInjectedLicenseString runs only after the endpoint lookup. Assigning an equal
        /// string does nothing.
        /// </summary>
        public string LicenseString
        {
            get => _licenseString;
            set
            {
                if (value != _licenseString)
                {
                    _licenseString = value;
                    _persistenceManager.SetLicense(RegionalEndpoint.EndpointUrl, _licenseString);
                }
            }
        }

        public Token Token
        {
            get => _token;
            set
            {
                // The comparison is by reference, so assigning the same Token instance again is
                // not persisted, while a new instance with equal contents is.
                if (!ReferenceEquals(_token, value))
                {
                    _token = value;
                    _persistenceManager.SetToken(RegionalEndpoint.EndpointUrl, _token);
                }
            }
        }

        public ServiceEndpoint RegionalEndpoint
        {
            get => _regionalEndpoint;
            set
            {
                if (!ReferenceEquals(_regionalEndpoint, value))
                {
                    _regionalEndpoint = value;
                    // A null endpoint is persisted as a null URL.
                    _persistenceManager.SetRegionalEndpointUrl(_regionalEndpoint?.EndpointUrl);
                }
            }
        }

        public async Task<ICloudAgent> InitCloudAgentAsync(ConfigurationData configuration, AppRegistrationInfo appRegistrationInfo)
        {
            if (configuration.EndpointDiscoveryServiceUrl == null) throw new ArgumentNullException(nameof(ConfigurationData.EndpointDiscoveryServiceUrl));
            
            // Once set, later calls return this wrapper without repeating discovery or licensing.
            // The configuration argument is still null-checked first.
            if (_cloudAgentInitialized)
            {
                Logger.Info("CAWrapper already initialized");
                return this;
            }

            Logger.Info("CAWrapper Initializing with URI {0}", configuration.EndpointDiscoveryServiceUrl);

            var headers = SetBaseURIHeader(appRegistrationInfo);

            // Endpoint discovery must finish first: the licence and token below are looked up and
            // stored per regional endpoint URL.
            await SetBaseUriFromCountryAsync(configuration, headers);

            CloudEnvironment = configuration.GnOsCloudEnvironment;

            // An injected licence replaces any stored one, because it goes through the setter and
            // is persisted before the stored value is read back below.
            CheckForInjectedLicenseString(configuration);

            // The backing fields are assigned directly so that loading from persistence does not
            // write the same values straight back.
            _licenseString = _persistenceManager.GetLicense(RegionalEndpoint.EndpointUrl);
            _token = _persistenceManager.GetToken(RegionalEndpoint.EndpointUrl);

            // Initialize cache for challenge responses from cloud; cache challenge for 5 minutes before expires
            _challengeCache = new CloudTimeExpiredCache<string>(TimeSpan.FromMinutes(5));
            
            try
            {
                // A licence is requested only when none is stored or injected, and the request is
                // built from the currently paired hearing instruments.
                if (string.IsNullOrEmpty(_licenseString))
                {
                    var request = new AppLicenseRequestModel
                    {
                        HearingInstruments = _hearingModel.LiveHearingSystem.GetPairedHearingInstruments().OfType<HearingInstrument>().Select(hi => hi.ToHIDataModel()).ToList()
                    };
                    LicenseString = await GetClientLicenseAsync(request);
                }

                // The flag is set before the token step. From here on, later calls return early
                // even if fetching the token below throws.
                _cloudAgentInitialized = true;
                IsCloudAgentInitialized = true;
                // Subscribing before the token request means a token issued during that request is
                // also saved through CloudAgent_OnTokenChanged.
                CloudAgent.OnTokenChanged += CloudAgent_OnTokenChanged;

                if (Token == null)
                {
                    Token = await InitializeAgentAsyncForTokenAsync(_licenseString);
                }
                else
                {
                    // A persisted token is handed back to CloudAgent so that it is used without a
                    // new initialization round trip.
                    CloudAgent.SetToken(Token);
                }
                return this;
            }
            catch (TaskCanceledException x)
            {
                throw new CloudException("Failed to initialize cloud agent: The operation timed out.", x);
            }
            catch (NoNetworkException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CloudException("Failed to initialize cloud agent", e);
            }
        }
        
        /// <summary>
        /// Set cloud base URI in the following order (up to the first successful):
        /// <list type="number">
        /// <item>Using HIID Endpoint Discovery - only supported if an HI is paired</item>
        /// <item><see cref="ConfigurationData.FallBackCountryCode"/> - configured in the app's configuration file (i.e. App.Config.MockA.json)</item>
        /// <item><see cref="ConfigurationData.InitialCountryCode"/> - configured on inital first run, sourced from <see cref="DeviceInfo.CountryCode"/> <see cref="AppRegistrationInfo"/> within <see cref="ConfigurationData.DeviceInformation"/></item>
        /// </list>
        /// </summary>
        private async Task SetBaseUriFromCountryAsync(ConfigurationData configuration, IDictionary<string, string> headers)
        {
            GNOSEndpoints endpoints = null;

            // When the hearing instrument exposes a country code, the HIID lookup is skipped.
            // endpoints stays null, so the country lookup below still runs.
            if(HiExposeCountryCode(out string hiCountryCode))
            {
                // skip call to discovery service and just use this country code 
                Logger.Trace("Using CountryCode from HI: {0}", hiCountryCode);
                _deviceLocaleManager.CountryCodeCloud = hiCountryCode; 
            }
            else
            {
                // hi does not expose country code, check for HIId

                if(!configuration.SkipHiidEndpointDiscovery)
                {
                    // Try look up HIID from endpointDiscovery service
                    try
                    {
                        // Only ServiceException is caught here. Any other failure from reading the
                        // paired instrument or from the lookup ends initialization.
                        var hiid = _hearingModel.LiveHearingSystem.GetPairedHearingInstrument().ToHIDataModel().HIID;
                        endpoints = await GetGnOsEndpointsFromHiIdAsync(hiid, configuration);
                    }
                    catch (ServiceException e)
                    {
                        Logger.Trace("Unable to lookup HIID in Endpoint Discovery Service. ServiceException: {0}", e.StatusCode);
                    }
                }
            }

            // The country lookup is the last resort; if it throws, the exception propagates and no
            // endpoint is set.
            if(endpoints == null)
            {
                // fallback to country lookup
                endpoints = await GetGnOsEndpointsFromCountryAsync(configuration);
            }

            CountryCode = endpoints.CountryCode;
            // The endpoint name is matched case-insensitively. If there is no match,
            // RegionalEndpoint becomes null, and both the base URI and the subscription key passed
            // on are null.
            RegionalEndpoint = endpoints.ServiceEndpoints.FirstOrDefault(ep => ep.EndpointName.Equals(EndpointName, StringComparison.OrdinalIgnoreCase));
            var subscriptionKey = GetSubscriptionKeyFromId(configuration, RegionalEndpoint?.SubscriptionKeyId);

            Logger.Trace("Using GNOS endpoint {0} with subscription key id: {1}", RegionalEndpoint?.EndpointUrl, RegionalEndpoint?.SubscriptionKeyId);
            CloudAgent.SetBaseURI(RegionalEndpoint?.EndpointUrl, headers, subscriptionKey);
            EndpointDiscoveryServiceUri = configuration.EndpointDiscoveryServiceUrl;
        }

        /// <summary>
        /// Checks HI for Patient Consent. If TS >5.2, will check Consent for country code.
        /// FromCountry TS 4 (1.0.x) and earlier this piece of data will also be available for DFU data transfered prior to 1.1 release
        /// </summary>
        /// <param name="countryCode">country code if stored in hearing instrument</param>
        /// <returns>true if a country code is stored in hearing instrument</returns>
        private bool HiExposeCountryCode(out string countryCode)
        {
            // The consent data is taken from the instrument with the best available state, which
            // may be either side.
            var consent = _hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().GetPatientConsentData();

            countryCode = consent?.CountryCode;

            // An empty code counts as not exposed.
            return string.IsNullOrEmpty(countryCode) == false;
        }

        private static string GetSubscriptionKeyFromId(ConfigurationData configuration, string subscriptionKeyId)
        {
            if (subscriptionKeyId != null)
            {
                // If no key matches, FirstOrDefault returns a default pair whose Value is null,
                // and that null is handled below. Key ids are matched case-insensitively.
                var subscriptionKey = configuration.SubscriptionKeys.FirstOrDefault(k => k.Key.Equals(subscriptionKeyId, StringComparison.OrdinalIgnoreCase)).Value;
                if (!string.IsNullOrEmpty(subscriptionKey))
                {
                    Logger.Trace("Using subscription key for KeyID: {0}", subscriptionKeyId);
                    return subscriptionKey;
                }

                Logger.Error("No subscription key found for keyId: {0}", subscriptionKeyId);
            }
            else
            {
                Logger.Error("Subscription keyId must not be null");
            }

            // Missing keys are only logged; callers receive null and continue.
            return null;
        }

        private void CheckForInjectedLicenseString(ConfigurationData configuration)
        {
            if (configuration.ClientLicense != null)
            {
                Logger.Trace("Found injected license string");
                LicenseString = configuration.ClientLicense;
            }
        }

        private void CloudAgent_OnTokenChanged(Token token)
        {
            Token = token;
            // The new token is persisted through the Token setter before being logged.
            Logger.Trace("OnTokenChanged new expire date: {0}", token.ExpirationDate);
        }

        public Dictionary<string, string> SetBaseURIHeader(AppRegistrationInfo appRegistrationInfo)
        {
            // Missing values are sent as empty strings rather than being left out, so all four
            // headers are always present.
            var headers = new Dictionary<string, string>
            {
                {
                    "App_Version",
                    appRegistrationInfo?.DeviceInfo.AppVersion ?? String.Empty
                },
                {
                    "App_Instance",
                    appRegistrationInfo?.DeviceInfo.AppPackageName ?? String.Empty
                },
                {
                    "App_Manufacturer",
                    appRegistrationInfo?.DeviceInfo.Manufacturer ?? String.Empty
                },
                {
                    "X-Correlation-ID",
                    _persistenceManager.GetCorrelationId() ?? String.Empty
                }
            };

            return headers;
        }

        public async Task<T> HandleCloudCall<T>(Expression<Func<Task<T>>> action)
        {
            // The network check comes before any logging or breaker use, so calls made while
            // offline never count toward the breaker.
            if (!_networkMonitor.IsNetworkAvailable)
            {
                Logger.Trace("RegisterAppAsync has no internet connection");
                throw new NoNetworkException();
            }

            // Only lambdas whose body is a single method call are logged. For any other body the
            // cast gives null and the log helpers do nothing.
            LogRequest(action.Body as MethodCallExpression);

            // The expression is compiled on every call. The compiled delegate is reused for the
            // retries below, so a retry calls the same method with the same captured arguments.
            var cloudAction = action.Compile();
            var result = default(T);
            Logger.Trace("(HandleCloudCall) ---- Circuit breaker state before execution: {0}", _circuitBreakerPolicy.CircuitState);
            try
            {
                // The cloud-call lock is taken inside the breaker, so calls through this wrapper
                // reach the cloud one at a time, and the breaker still sees each call's outcome.
                // The lock is released before the catch block runs, which lets the token and
                // licence renewals below re-enter HandleCloudCall and take the lock again.
                result = await _circuitBreakerPolicy.ExecuteAsync(async () =>
                {
                    using (await _cloudCallLock.LockAsync())
                    {
                        return await cloudAction();
                    }
                });
                LogResult(action.Body as MethodCallExpression, result);
            }
            catch (ServiceException se)
            {
                Logger.Error(se, "Error in service call");
                LogException(action.Body as MethodCallExpression, se);

                // The token is renewed through InitializeAgentAsyncForTokenAsync, which itself
                // goes through HandleCloudCall, so a SEC_05 on that renewal is not handled here.
                // The failed request is then repeated once, under the lock but outside the
                // breaker, so a second failure propagates as is and the breaker does not count it.
                if (se.Errors?.ContainsKey("SEC_05") == true && // Invalid token
                    (action.Body as MethodCallExpression)?.Method.Name != nameof(CloudAgent.InitializeAgentForTokenAsync))
                {
                    // Token expired
                    Token = await InitializeAgentAsyncForTokenAsync(_licenseString);

                    // A bare throw here rethrows the original SEC_05 exception, not a new one.
                    if (Token == null) throw;

                    LogRequest(action.Body as MethodCallExpression);
                    using (await _cloudCallLock.LockAsync())
                    {
                        result = await cloudAction();
                    }
                    LogResult(action.Body as MethodCallExpression, result);
                }
                else if (se.Errors?.ContainsKey("SEC_06") == true)
                {
                    // License expired
                    var license = await RenewClientLicenseAsync(_licenseString);
                    // If the renewed licence comes back null or empty, nothing is retried and the
                    // method returns default(T), because result was never assigned.
                    if (!string.IsNullOrEmpty(license))
                    {
                        LicenseString = license;
                        LogRequest(action.Body as MethodCallExpression);
                        result = await cloudAction();
                        LogResult(action.Body as MethodCallExpression, result);
                    }
                }
                else if (se.Errors?.ContainsKey("SEC_07") == true)
                {
                    // License revoked
                    LicenseRevoked.Raise(this, EventArgs.Empty);
                    throw;
                }
                else if (se.Errors?.ContainsKey("RT_2105") == true)
                {
                    // No patient has been consented yet. Return patient from cache.
                    return default(T);
                }
                else if (se.Errors?.ContainsKey("SVC_4600") == true || 
                         se.Errors?.ContainsKey("SVC_4601") == true || 
                         se.Errors?.ContainsKey("SVC_4602") == true || 
                         se.Errors?.ContainsKey("SVC_4603") == true || 
                         se.Errors?.ContainsKey("SVC_4604") == true)
                {
                    // result is still default(T) here because the failed call never assigned it,
                    // so unsupported commands look like an empty answer to the caller.
                    return result; // Older hearing instruments does not support some RSR/RFT commands. We have to accept that.
                }
                else
                {
                    // Consent-related service errors are turned into their own exception type
                    // before the generic logging below, so callers can tell them apart from other
                    // failures.
                    var consentException = se.ToConsentException();
                    if (consentException != null)
                    {
                        throw consentException;
                    }

                    // For example, Errors {"A": "x", "B": "y"} logs "Code: A, Message: x\nCode: B,
                    // Message: y". If Errors is null or empty, the log shows only the status code
                    // name, such as "BadRequest".
                    var errorMessage = string.Join("\n", (se.Errors ?? new Dictionary<string, string>()).Select(err => "Code: " + err.Key + ", Message: " + err.Value));
                    errorMessage = string.IsNullOrEmpty(errorMessage) ? se.StatusCode.ToString() : errorMessage;
                    Logger.Error(errorMessage);
                    throw;
                }
            }

            Logger.Trace("(HandleCloudCall) ---- Circuit breaker state after execution: {0}", _circuitBreakerPolicy.CircuitState);
            return result;
        }

        private static void LogRequest(MethodCallExpression expression)
        {
            if (expression?.Method != null)
            {
                // Argument values are built lazily and only when the trace line is actually
                // written. Each argument expression is compiled and evaluated again, so any work
                // inside an argument, such as the Base64 encoding in RenewClientLicenseAsync, runs
                // a second time.
                Logger.Trace(">>> {0}.{1}({2})", expression.Method.DeclaringType.Name, expression.Method.Name, new LogArgumentDeferred(() =>
                    {
                        var newArgs = expression.Arguments.Select(a =>
                        {
                            var lambda = Expression.Lambda(a);
                            return lambda.Compile().DynamicInvoke();
                        });
                        // Arguments are paired with parameter names by position. Each value is
                        // JSON-serialized, so licences, tokens and personal data passed as
                        // arguments appear in trace output.
                        var namedArguments = newArgs.Select((a, i) => expression.Method.GetParameters()[i].Name + ": " + JsonConvert.SerializeObject(a));
                        return string.Join(", ", namedArguments);
                    })
                );
            }
        }

        private static void LogResult<T>(MethodCallExpression expression, T result)
        {
            if (expression?.Method != null)
            {
                // The result is serialized only when the trace line is written. For example, a
                // bool result prints "true" and a null result prints "null".
                Logger.Trace("<<< {0}.{1}(Result: {2})", expression.Method.DeclaringType.Name, expression.Method.Name, new LogArgumentDeferred(() => JsonConvert.SerializeObject(result)));
            }
        }

        private static void LogException(MethodCallExpression expression, Exception exception)
        {
            if (expression?.Method != null)
            {
                Logger.Trace("<<< {0}.{1}(Exception: {2})", expression.Method.DeclaringType.Name, expression.Method.Name, new LogArgumentDeferred(() =>
                    {
                        if (exception is ServiceException serviceException)
                        {
                            var errors = serviceException.Errors?.Select(e => $"({e.Key}: {e.Value})");
                            // If a ServiceException has no error entries, the full exception text
                            // is logged instead.
                            if (errors != null && errors.Any())
                            {
                                return string.Join(", ", errors);
                            }
                        }

                        return exception.ToString();
                    })
                );
            }
        }

        /// <summary>
        /// Gets a ClientLicense from the server. The license is based on the app, datamodel version, and HI info.
        /// </summary>
        /// <param name="request">The request for the license.</param>
        /// <returns>License response</returns>
        public async Task<string> GetClientLicenseAsync(AppLicenseRequestModel request)
        {
            return await HandleCloudCall(() => CloudAgent.GetClientLicenseAsync(request));
        }

        public async Task<bool> InitializeAgentAsync(string licenseString)
        {
            return await HandleCloudCall(() => CloudAgent.InitializeAgentAsync(licenseString));
        }

        public async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceId = null, string hcpUserId = null, string storeId = null, string fswPatientGuid = null)
        {
            return await HandleCloudCall(() => CloudAgent.GetInitializationInfoAsync(hiModelLeft, hiModelRight, deviceId, hcpUserId, storeId, fswPatientGuid));
        }

        public async Task<Token> InitializeAgentAsyncForTokenAsync(string licenseString)
        {
            return await HandleCloudCall(() => CloudAgent.InitializeAgentForTokenAsync(licenseString));
        }

        public async Task<string> RenewClientLicenseAsync(string licenseString)
        {
            // The licence is sent as UTF-8 bytes encoded in Base64; for example, "ab" becomes
            // "YWI=".
            return await HandleCloudCall(() => CloudAgent.RenewClientLicenseAsync(Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseString))));
        }

        private async Task<GNOSEndpoints> GetGnOsEndpointsFromHiIdAsync(string hiId, ConfigurationData configurationData)
        {
            return await HandleCloudCall(() => CloudAgent.GetHISpecificRegionalURIAsync(
                hiId: hiId,
                discoveryEndpointUrl: configurationData.EndpointDiscoveryServiceUrl,
                discoveryEndpointApiVersion: DiscoveryEndpointApiVersion,
                cloudEnvironment: configurationData.GnOsCloudEnvironment));
        }

        private async Task<GNOSEndpoints> GetGnOsEndpointsFromCountryAsync(ConfigurationData configurationData)
        {
            Logger.Trace("Lookup endpoints from CountryCodeFallBack: {0}", _deviceLocaleManager.CountryCode);
            return await HandleCloudCall(() => CloudAgent.GetRegionSpecificURIAsync(
                countryCode: _deviceLocaleManager.CountryCode,
                discoveryEndpointUrl: configurationData.EndpointDiscoveryServiceUrl,
                discoveryEndpointApiVersion: DiscoveryEndpointApiVersion,
                cloudEnvironment: configurationData.GnOsCloudEnvironment));
        }

        /// <summary>
        /// Updates the language that is saved in the cloud.
        /// </summary>
        /// <param name="deviceId">The device ID for identification.</param>
        /// <param name="language">The language code (english is en-US).</param>
        /// <returns>False if failed. Completed task if ok.</returns>
        public async Task<bool> UpdateLanguageAsync(string deviceId, string language)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateLanguageAsync(deviceId, language));
        }

        /// <summary>
        /// Submits DHR data to the cloud.
        /// </summary>
        /// <param name="serializedContent">The serialized DHR data.</param>
        public async Task<bool> SubmitDhrDataAsync(string serializedContent)
        {
            return await HandleCloudCall(() => CloudAgent.SubmitDhrDataAsync(serializedContent));
        }

        /// <summary>
        /// Gets MyUsage data from the server.
        /// </summary>
        /// <param name="right">The right side hearingInstrument.</param>
        /// <param name="left">The left side hearingInstrument.</param>
        /// <param name="from">The start date to look for usage data.</param>
        /// <param name="to">The end date to look for usage data.</param>
        /// <param name="deviceId">The device ID to requst the data from.</param>
        public async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left, DateTime from, DateTime to, string deviceId)
        {
            return await HandleCloudCall(() => CloudAgent.GetMyUsageAsync(right, left, from, to, deviceId));
        }

        /// <summary>
        /// Submits MyUsage data to the server.
        /// </summary>
        /// <param name="serializedContent">The serialized MyUsage data from the DataFormat API to send to the server. See \DataFormat\DataFormatAPI\MyUsageReportAPI.cs</param>
        public async Task<bool> SubmitMyUsageAsync(string serializedContent)
        {
            return await HandleCloudCall(() => CloudAgent.SubmitMyUsageAsync(serializedContent));
        }

        /// <summary>
        /// Gets a remote service request from cloud and returns it with its current status
        /// </summary>
        /// <param name="rsrId">The Id for the RSR object to update</param>
        /// <param name="hiid">hiid of the hearing instrument used with the rsrId</param>
        /// <param name="btAddress">BT Add of the hearing instrument used with the rsrId</param>
        /// <param name="includeRsrPackage">if true the RSR package is included in the result.</param>
        public async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage = false)
        {
            return await HandleCloudCall(() => CloudAgent.GetRemoteServiceRequestCurrentStatusAsync(rsrId, hiid, btAddress, includeRsrPackage));
        }

        /// <summary>
        /// Updates the remote fine tuning object in the cloud, with mobile app action on it.
        /// </summary>
        /// <param name="rftId">The Id for the Remote Fine Tuning object to update.</param>
        /// <param name="cloudStatus">The updated status of the Remote Fine Tuning object</param>
        /// <param name="hiR">HearingInstrumentModel containing right side HI</param>
        /// <param name="hiL">HearingInstrumentModel containing left side HI</param>
        public async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftId, RFTStatus cloudStatus, HearingInstrumentDataModel hiR, HearingInstrumentDataModel hiL)
        {
            // Status updates for remote fine-tuning are also serialized against each other, so two
            // updates never run through HandleCloudCall at the same time.
            using (await _updateRFTLock.LockAsync())
            {
                return await HandleCloudCall(() => CloudAgent.UpdateRemoteFineTuningStatusAsync(rftId, cloudStatus, hiR, hiL));
            }
        }


        /// <summary>
        /// Used to Toggle the property on cloud, If hi is RFT enabled or not
        /// </summary>
        /// <param name="hiid">Hiid of the HI</param>
        /// <param name="btAddress">BtAddress of the HI</param>
        /// <param name="rftIndicator">Flag to Toggle RFT indicator</param>
        /// <param name="patientId">Hash value of patient name</param>
        /// <returns>returns true if indicator is sent to the cloud.</returns>
        public async Task<bool> UpdateRemoteFineTuningIndicatorAsync(string hiid, string btAddress, bool rftIndicator, string patientId)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateHIRFTIndicator(hiid, btAddress, rftIndicator, patientId));
        }

        /// <summary>
        /// Gets all RemoteServiceRequest associated with the given hiid.
        /// </summary>
        /// <param name="right">The right side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="left">The left side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <returns>A list of all the RemoteServiceRequests associated with the given hiid</returns>
        public async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left)
        {
            return await HandleCloudCall(() => CloudAgent.GetRemoteServiceRequestsAsyncV2(right, left));
        }

        /// <summary>
        /// Gets corresponding remote fine tuning data from server.
        /// </summary>
        /// <param name="rftId">The Id for the Remote Fine Tuning object.</param>
        /// <param name="right">The right side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="left">The left side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <returns>data modol for remote fine tuning agent</returns>
        public async Task<string> GetRemoteFineTuningPackageAsync(string rftId, HearingInstrumentDataModel right, HearingInstrumentDataModel left)
        {
            return await HandleCloudCall(() => CloudAgent.GetRemoteFineTuningPackageAsync(rftId, right, left));
        }

        /// <summary>
        ///  Gets the RemoteFineTuning dispenser comment from the cloud.
        /// </summary>
        /// <param name="rftId">The Id for the RemoteFineTuning object in the cloud.</param>
        /// <param name="hi">The right side hearing instrument.</param>
        /// <returns>The text that was part of the object.</returns>
        public async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftId, HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.GetRemoteFineTuningDispenserMessageAsync(rftId, hi));
        }

        /// <summary>
        /// Gets the earliest and last RemoteFineTuning package created from the server.
        /// </summary>
        /// <param name="right">The right <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="left">The left <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <returns>A list of <see cref="RemoteFineTuningDataModel"/> sorted according to it's OnlyForAudiologistOnly (first) and Revision(second) property.</returns>
        public async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackages(HearingInstrumentDataModel right, HearingInstrumentDataModel left)
        {
            return await HandleCloudCall(() => CloudAgent.GetFirstAndLastRemoteFineTuningPackagesAsync(right, left));
        }

        /// <summary>
        /// Gets the latest RemoteFineTuning package created from the server.
        /// </summary>
        /// <param name="right">The right <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="left">The left <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <returns>A list of <see cref="RemoteFineTuningDataModel"/> sorted according to it's OnlyForAudiologistOnly (first) and Revision(second) property.</returns>
        public async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel right, HearingInstrumentDataModel left)
        {
            return await HandleCloudCall(() => CloudAgent.GetLatestRemoteFineTuningDataAsync(right, left));
        }

        /// <summary>
        /// Submit adl data to server.
        /// </summary>
        /// <param name="adlData">The ADL data.</param>
        public async Task<bool> SubmitAdlDataAsync(string adlData)
        {
            return await HandleCloudCall(() => CloudAgent.SubmitAdlDataAsyncV2(adlData));
        }

        /// <summary>
        /// Submit remote service request to server.
        /// </summary>
        /// <param name="pkgString">The remote service request.</param>
        public async Task<string> SubmitRemoteServiceRequestAsync(string pkgString)
        {
            return await HandleCloudCall(() => CloudAgent.SubmitRemoteServiceRequestAsyncV2(pkgString));
        }

        public async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            return await HandleCloudCall(() => CloudAgent.IsRemoteOptimizationServiceAvailableAsync());
        }

        public async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hi));
        }

        public async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments info)
        {
            return await HandleCloudCall(() => CloudAgent.RegisterMobileDeviceWithHIAsyncV2(info));
        }

        public async Task<bool> UpdateCochlearPairingInformationAsync(CochlearPairingInfoModel info)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateCochlearPairingInformation(info));
        }

        public Task<string> GetHearingInstrumentsChallengeAsync()
        {
            // get latest challenge from cache if it is not expired yet
            return _challengeCache.CachedOrExecute(() => HandleCloudCall(() => CloudAgent.GetHearingInstrumentsChallengeAsync()));
        }

        public async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse)
        {
            return await HandleCloudCall(() => CloudAgent.ValidateHIChallengeAsync(challengeResponse));
        }

        public async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments device)
        {
            return await HandleCloudCall(() => CloudAgent.RegisterMobileDeviceAsyncV2(device));
        }

        public async Task<bool> UpdateMobileDeviceAsync(MobileDevice mobileDevice)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateMobileDeviceInfoAsync(mobileDevice));
        }

        public async Task<bool> UpdatePNSHandleAsync(MobileDevice mobileDevice)
        {
            return await HandleCloudCall(() => CloudAgent.UpdatePNSHandleAsync(mobileDevice));
        }

        /// <summary>
        /// Gets the latest consent from the server. This is based on which HI is supplied.
        /// </summary>
        /// <param name="language">sub-tag deprecated Language code (e.g. da-DK) to get the latest consent from.</param>
        /// <param name="hiRight">The right side hearingInstrument.</param>
        /// <param name="hiLeft">The left side hearingInstrument.</param>
        /// <param name="deviceId">The device ID that is sent to the service.</param>
        /// <returns>A ConsentDataModel object, or null if no consent exists for the supplied HI.</returns>
        public async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId, string hcpUserId, string storeId)
        {
            // The country sent is the device locale's CountryCode, not the one found during
            // endpoint discovery.
            return await HandleCloudCall(() => CloudAgent.GetLatestConsentAsyncV2(language, hiRight, hiLeft, deviceId, _deviceLocaleManager.CountryCode, null, hcpUserId, storeId));
        }

        /// <summary>
        /// Get the patient consent from the server that is currently linked to the supplied HI.
        /// </summary>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="hi">The HI to match with a patient consent.</param>
        /// <returns>Null, or a ConsentModelDM object.</returns>
        public async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceId, HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.GetPatientConsentedInfoAsync(deviceId, hi));
        }

        public async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceId, HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.GetPatientConsentStatusAsync(deviceId, hi));
        }

        /// <summary>
        /// Submit a patient consent to the server. Include details like the name, consent ID if it exist, the HI and the device ID.
        /// </summary>
        /// <param name="patientFirstName">The patient's first name.</param>
        /// <param name="patientLastName">The patient's last name.</param>
        /// <param name="consentId">The consent ID.</param>
        /// <param name="status">The concent status (pending, accepted or rejected).</param>
        /// <param name="hiRight">The right HI to link with the consent.</param>
        /// <param name="hiLeft">The left HI to link with the consent.</param>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="language">The language of use (e.g. en-US).</param>
        /// <param name="optionalConsent">The indivual consents for optional purposes</param>
        /// <param name="hcpUserId">The hcpUserId of the current user of the hearingsystem.</param>
        /// <param name="storeId">The store Id associated with the hearingsystem.</param>
        /// <returns>the Patient object</returns>
        public async Task<PatientModel> SubmitPatientConsent(string patientFirstName, string patientLastName, string consentId, ConsentStatus status, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId, string language, string optionalConsent, string hcpUserId, string storeId, string fswPatientGuid, 
            bool? isNoahPatient, long? fswPatientId)
        {
            // fswPatientId is narrowed to int? with the default unchecked conversion, so values
            // above int.MaxValue wrap to a different number.
            return await HandleCloudCall(() => CloudAgent.SubmitPatientConsentV2(patientFirstName, patientLastName, consentId, status, hiRight, hiLeft, deviceId, language, optionalConsent, _deviceLocaleManager.CountryCode, null, hcpUserId, storeId, fswPatientGuid, isNoahPatient, (int?)fswPatientId));
        }

        /// <summary>
        /// Update a new consent with one or more HIs when using same device without new consent creation
        /// </summary>
        /// <param name="consentId">The consent ID.</param>
        /// <param name="status">The concent status (pending, accepted or rejected).</param>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="hiRight">The right HI to link with the consent.</param>
        /// <param name="hiLeft">The left HI to link with the consent.</param>
        /// <returns>success</returns>
        public async Task<bool> UpdatePatientConsentAsync(string consentId, ConsentStatus status, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            return await HandleCloudCall(() => CloudAgent.UpdatePatientConsentV2(consentId, status, deviceId, hiRight, hiLeft));
        }

        /// <summary>
        /// Update a new optional consent with one or more HIs when using same device without new consent creation
        /// </summary>
        /// <param name="consentId">The consent ID.</param>
        /// <param name="optionalConsent">optional consent.</param>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="hiRight">The right HI to link with the consent.</param>
        /// <param name="hiLeft">The left HI to link with the consent.</param>
        /// <returns>success</returns>
        public async Task<bool> UpdateOptionalConsentAsync(string consentId, string optionalConsent, string deviceId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateOptionalConsentsAsync(consentId, optionalConsent, deviceId, hiRight, hiLeft));
        }

        /// <summary>
        /// Gets the RFU status associated with the given HI
        /// </summary>
        /// <param name="hiRight">The right side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="hiLeft">The left side <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="deviceId">The deviceId of the mobile device.</param>
        /// <returns>List of <see cref="RemoteFirmwareUpdateDataModel"/>: 1st is the right, 2nd is the left, and the rest are created by the HCP </returns>
        public async Task<List<RemoteFirmwareUpdateDataModel>> GetRfuStatusAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, string deviceId)
        {
            return await HandleCloudCall(() => CloudAgent.GetRFUHIStatusAsync(hiRight, hiLeft, deviceId));
        }

        /// <summary>
        /// Download corresponding remote firmware update files from server.
        /// </summary>
        /// <param name="rfuId">The Id for the Remote Firmware Update object.</param>
        /// <param name="hiRight">The right <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <param name="hiLeft">The left <see cref="HearingInstrumentDataModel"/>containing HIID of the hearing instrument.</param>
        /// <returns><see cref="RemoteFirmwareUpdateDataModel"/> that contains a byte array to the firmware file</returns>
        public async Task<RemoteFirmwareUpdateDataModel> GetRfuDataAsync(string rfuId, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            return await HandleCloudCall(() => CloudAgent.DownloadRFUAsync(rfuId, hiRight, hiLeft));
        }

        /// <summary>
        /// updates the remote firmware update to the new status that is parsed in.
        /// </summary>
        /// <param name="newStatus">The new status of the remote firmware update object.</param>
        /// <returns>true if task is complete, false otherwise</returns>
        public async Task<bool> UpdateRfuStatusAsync(RemoteFirmwareUpdateDataModel newStatus)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateRFUHIStatusAsync(newStatus));
        }

        /// <summary>
        /// Gets the release notes related to the version and language given.
        /// </summary>
        /// <param name="languageCode">The language code that the release note must have.</param>
        /// <param name="firmwareVersion">The Firmware version associated with the Release note</param>
        /// <param name="hiRight">HIID of the right instrument that is connected</param>
        /// <param name="hiLeft">HIID of the left instrument that is connected</param>
        /// <returns>List of release notes if no exception occurs; else, empty list</returns>
        public async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            return await HandleCloudCall(() => CloudAgent.GetRFUReleaseNotesAsync(languageCode, firmwareVersion, hiRight, hiLeft));
        }
        
        /// <summary>
        /// Is Remote Firmware Update is available
        /// </summary>
        /// <returns>true if RFU is available.</returns>
        public async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            return await HandleCloudCall(() => CloudAgent.IsRemoteFirmwareUpdateServiceAvailableAsync());
        }

        public async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.CanPerformRemoteFirmwareUpdateOnGivenHIAsync(hi));
        }

        public async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight)
        {
            return await HandleCloudCall(() => CloudAgent.GetFittingRatingAsync(hiLeft, hiRight));
        }

        public async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiLeft, HearingInstrumentDataModel hiRight, RemoteFineTuningRatingsModel remoteFineTuningRatingsModel)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateFittingRatingAsync(hiLeft, hiRight, remoteFineTuningRatingsModel));
        }
        
        /// <summary>
        /// Gets teleconfig from server
        /// </summary>
        public async Task<bool> IsTeleAudiologyEnabled(HearingInstrumentDataModel hi)
        {
            return await HandleCloudCall(() => CloudAgent.IsTelekeyEnabledAsync(hi));
        }

        /// <summary>
        /// Update transducer details for self measurement.
        /// </summary>
        /// <param name="remoteContentPackage">The serialized transducer package.</param>
        public async Task<bool> SaveTransducerDetailsAsync(string remoteContentPackage)
        {
            return await HandleCloudCall(() => TransducerAgent.SaveTransducerDetailsAsync(remoteContentPackage));
        }
        
        public async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            return await HandleCloudCall(() => RendezvousAgent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress));
        }   

        public async Task<TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, HIDataModel rightHI, HIDataModel leftHI)
        {
            return await HandleCloudCall(() => RendezvousAgent.GetLiveAssistanceSessionStatusAsync(sessionID, rightHI, leftHI));
        }

        public async Task<TeleAudiologyConnectionEventResponse> NotifyLiveAssistanceConnectionEventAsync(TeleAudiologyConnectionEvent connectionEvent)
        {
            return await HandleCloudCall(() => RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent));
        }

        public async Task<HIMessageCollection> GetHIMessages(HIMessageModel hiMessageModel)
        {
            return await HandleCloudCall(() => CloudAgent.GetHIMessagesAsync(hiMessageModel));
        }

        public async Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMessageModel)
        {
            return await HandleCloudCall(() => CloudAgent.UpdateHIMessageStatusAsync(hiMessageModel));
        }

        public async Task<bool> HIFactoryResetAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            return await HandleCloudCall(() => CloudAgent.HIFactoryResetAsync(rightHI, leftHI));
        }

        public async Task<bool> UploadSelfFittingData(string selfFittingData)
        {
            return await HandleCloudCall(() => CloudAgent.SubmitSelfFittingDataAsync(selfFittingData));
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after an explicit dispose because nothing remains to
            // clean up.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return at once, so the handler is removed only once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Managed
                CloudAgent.OnTokenChanged -= CloudAgent_OnTokenChanged;
            }

            _disposed = true;
        }
    }
}
