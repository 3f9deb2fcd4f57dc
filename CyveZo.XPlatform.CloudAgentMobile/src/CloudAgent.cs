namespace CyveZo.XPlatform.CloudAgentMobile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using CyveZo.XPlatform.CloudAgentMobile.Models;
    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using CyveZo.XPlatform.Helpers;

    /// <summary>
    /// Cloud agent.
    /// </summary>
    public static class CloudAgent
    {
        /// <summary>
        /// Callback method to notify errors.
        /// </summary>
        private static System.Action<ServiceException> _OnErrorCallback;

        /// <summary>
        /// The base URI of the cloud service.
        /// </summary>
        private static string _BaseURI;

        /// <summary>
        /// The GNOS API headers.
        /// </summary>
        private static IDictionary<string, string> _headers;

        /// <summary>
        /// The current token.
        /// </summary>
        internal static Token _Token;

        /// <summary>
        /// Token has been changed.
        /// </summary>
        public static event TokenChangedDelegate OnTokenChanged;

        /// <summary>
        /// Initializes static members of the <see cref="CloudAgent"/> class.
        /// </summary>
        static CloudAgent()
        {
            // The static constructor wires agent-side token changes into this class, so a token
            // refreshed inside any CloudAgentMobile instance updates _Token before the
            // OnTokenChanged subscribers run.
            CloudAgentMobile.TokenChanged = CloudAgentMobile_OnTokenChanged;
        }

        /// <summary>
        /// Gets or sets the error callback.
        /// </summary>
        /// <value>
        /// The on error callback.
        /// </value>
        public static Action<ServiceException> OnErrorCallback
        {
            get
            {
                return _OnErrorCallback;
            }

            set
            {
                // Stored first so the handler installed next finds the new callback.
                _OnErrorCallback = value;
                // The HttpHelperMethods error handler is installed only when this setter runs,
                // even with a null value. Until then, errors are not routed through
                // CloudAgent_OnErrorOccurred.
                HttpHelperMethods.ErrorHandler = CloudAgent_OnErrorOccurred;
            }
        }

        /// <summary>
        /// Sets the Base URI and the subscription key for the CloudAgent.
        /// </summary>
        /// <param name="baseAddress">Cloud service URL.</param>
        /// <param name="subscriptionKey">Subscription key to be passed in header.</param>
        public static void SetBaseURI(string baseAddress, string subscriptionKey)
        {
            // This overload keeps any headers set earlier and only refreshes the defaults and the
            // subscription key on top of them.
            _BaseURI = baseAddress;
            // Calling this with a null base address is not rejected here; the failure surfaces on
            // the next operation through SetBaseAddress.
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// Sets the Base URI and subscription key and will also use the passed headers.
        /// </summary>
        /// <param name="baseAddress">Cloud service URL.</param>
        /// <param name="headers">Headers to be passed.</param>
        /// <param name="subscriptionKey">Subscription key to be passed in header.</param>
        public static void SetBaseURI(string baseAddress, IDictionary<string, string> headers, string subscriptionKey)
        {
            // Assigned before the headers, so a request built after this call sees both the new
            // address and the new headers.
            _BaseURI = baseAddress;
            // The caller's dictionary is kept by reference, so the default headers added next also
            // appear in it, and later changes the caller makes to it affect every subsequent
            // request.
            _headers = headers;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// Gets the regional endpoints.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="subscriptionKey">The subscription key.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="discoveryURL">The discovery URL.</param>
        /// <param name="apiVersion">The API version.</param>
        /// <param name="environment">The environment.</param>
        /// <returns>The regional endpoints.</returns>
        public static async Task<GNOSEndpoints> SetRegionSpecificURIAsync(string countryCode, string subscriptionKey, IDictionary<string, string> headers = null, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints endpoint = null;

            using (var agent = new CloudAgentMobile())
            {
                // The discovery call does not use SetBaseAddress, so it works before any base URI
                // is set. Null discoveryURL, environment and apiVersion are passed through as they
                // are.
                GNOSEndpoints endpoints = await agent.GetCountrySpecificEndpointsAsync(discoveryURL, countryCode, environment, apiVersion);
                endpoint = GetLatestRegionalEndpoint(endpoints);
                // Looks the service name up again on the reduced result, which holds at most that
                // one endpoint. A null endpoint or list yields null instead of throwing.
                ServiceEndpoint serviceEndpoint = endpoint?.ServiceEndpoints?.FirstOrDefault(a => a.EndpointName.Equals("urn:gnos:services", StringComparison.OrdinalIgnoreCase));
                // The base URI and headers are changed only when the region provides a usable URL.
                // Otherwise the earlier configuration, if any, stays in place and the endpoints
                // (possibly null) are still returned.
                if (!string.IsNullOrWhiteSpace(serviceEndpoint?.EndpointUrl))
                {
                    // The three-argument overload replaces the stored headers with the given ones,
                    // even when headers is null, and then reapplies the defaults and the key.
                    SetBaseURI(serviceEndpoint.EndpointUrl, headers, subscriptionKey);
                }
            }

            // The caller gets the reduced endpoint set, not the raw discovery response.
            return endpoint;
        }

        /// <summary>
        /// Gets the regional endpoints based on the country code.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="discoveryURL">The discovery URL.</param>
        /// <param name="apiVersion">The API version.</param>
        /// <param name="environment">The environment.</param>
        /// <returns>The regional endpoints.</returns>
        public static async Task<GNOSEndpoints> GetRegionSpecificURIAsync(string countryCode, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints returnSingleEndpoint = null;

            using (var agent = new CloudAgentMobile())
            {
                GNOSEndpoints endpoint = await agent.GetCountrySpecificEndpointsAsync(discoveryURL, countryCode, environment, apiVersion);
                returnSingleEndpoint = GetLatestRegionalEndpoint(endpoint);
            }

            return returnSingleEndpoint;
        }

        /// <summary>
        /// Gets the regional endpoints based on the country of the HI.
        /// </summary>
        /// <param name="hiid">The HIID.</param>
        /// <param name="discoveryURL">The discovery URL.</param>
        /// <param name="apiVersion">The API version.</param>
        /// <param name="environment">The environment.</param>
        /// <returns>The regional endpoints.</returns>
        public static async Task<GNOSEndpoints> GetHISpecificRegionalURIAsync(string hiid, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints endpoints = null;

            using (var agent = new CloudAgentMobile())
            {
                GNOSEndpoints endpoint = await agent.GetHISpecificEndpointsAsync(discoveryURL, hiid, environment, apiVersion);

                endpoints = GetLatestRegionalEndpoint(endpoint);
            }

            return endpoints;
        }

        /// <summary>
        /// Gets the latest endpoint.
        /// </summary>
        /// <param name="endpointCollection">The endpoint collection.</param>
        /// <returns>returns the latest endpoint url.</returns>
        private static GNOSEndpoints GetLatestRegionalEndpoint(GNOSEndpoints endpointCollection)
        {
            GNOSEndpoints returnEndpoint = null; ServiceEndpoint endpoint = null;
            // A null collection, a null ServiceEndpoints list or an empty list all return null,
            // not an empty GNOSEndpoints. Callers must handle a null result.
            if (endpointCollection?.ServiceEndpoints?.Count > 0)
            {
                // Only endpoints named "urn:gnos:services" are kept, compared case-insensitively.
                // The same name is looked up again in SetRegionSpecificURIAsync, so both places
                // must change together.
                List<ServiceEndpoint> endpointList = endpointCollection.ServiceEndpoints.Where(a => a.EndpointName.Equals("urn:gnos:services", StringComparison.OrdinalIgnoreCase))?.OrderBy(b => b.DeprecationDate)?.ToList();
                // The result copies CountryCode, Environment and ValidUntil from the discovery
                // response but starts with an empty endpoint list. At most one endpoint is added
                // to it.
                returnEndpoint = new GNOSEndpoints
                {
                    CountryCode = endpointCollection.CountryCode,
                    Environment = endpointCollection.Environment,
                    ValidUntil = endpointCollection.ValidUntil,
                    ServiceEndpoints = new List<ServiceEndpoint>()
                };

                // If endpoints exist but none has the service name, the returned object has an
                // empty ServiceEndpoints list rather than being null.
                if (endpointList.Count > 0)
                {
                    // Ordering by a nullable date puts endpoints without a DeprecationDate first,
                    // so a null date at index 0 means at least one endpoint is not scheduled for
                    // deprecation and it is taken. Otherwise every endpoint has a date and the
                    // last one, with the latest date, is taken. For dates {D1, null, D3} the order
                    // is {null, D1, D3} and the undated endpoint wins. For {D1, D3} the order is
                    // {D1, D3} and the D3 endpoint wins.
                    endpoint = !endpointList[0].DeprecationDate.HasValue ? endpointList[0] : endpointList[endpointList.Count - 1];
                    returnEndpoint.ServiceEndpoints.Add(endpoint);
                }
            }

            return returnEndpoint;
        }

        /// <summary>
        /// This should be the first method call before using any methods in Cloud Agent.
        /// Helps in initializing the token in the Agent.
        /// </summary>
        /// <param name="licenseXml">The xml string containing ClientID, ClientSecret, etc.</param>
        /// <returns>the status; true for success and false for failure.</returns>
        public static async Task<bool> InitializeAgentAsync(string licenseXml)
        {
            using (var agent = new CloudAgentMobile())
            {
                // The base URI check runs before the token request, so initialization throws if
                // SetBaseURI was never called.
                SetBaseAddress(agent);
                // The token obtained here replaces the static token even when it is null, so a
                // failed initialization clears a previously valid token.
                _Token = await agent.InitializeAgentForTokenAsync(licenseXml);
            }

            // True only when a token was obtained. It says nothing about token expiry.
            return _Token != null;
        }

        /// <summary>
        /// This should be the first method call before using any methods in Cloud Agent.
        /// </summary>
        /// <param name="licenseXml">The xml string containing ClientID, etc.</param>
        /// <returns>the Token.</returns>
        public static async Task<Token> InitializeAgentForTokenAsync(string licenseXml)
        {
            using (var agent = new CloudAgentMobile())
            {
                // Same ordering rule as InitializeAgentAsync: the base URI must be set before the
                // token request.
                SetBaseAddress(agent);
                _Token = await agent.InitializeAgentForTokenAsync(licenseXml);

                // Returns the token itself, possibly null, instead of a success flag.
                return _Token;
            }
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        /// <param name="token">The token.</param>
        public static void SetToken(Token token)
        {
            // Assigned first so the agent configured next already carries this token.
            _Token = token;
            // The agent created here is only configured, not disposed. Configuring it also
            // enforces the base URI check, so SetToken throws if no base URI is set yet, after the
            // token has already been stored.
            SetBaseAddress(new CloudAgentMobile());
        }

        /// <summary>
        /// Gets the initialization information.
        /// </summary>
        /// <param name="hiModelright">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="hcpUserId">The idHCPUserID to look for.</param>
        /// <param name="storeId">The idStore to look for.</param>
        /// <param name="fswPatientGuid">The fsw Patient GUID to look for.</param>
        /// <returns>the initialization information.</returns>
        public static async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, string deviceID = null, string hcpUserId = null, string storeId = null, string fswPatientGuid = null)
        {
            // Stays null if the agent call returns null. Exceptions from the agent propagate to
            // the caller.
            MobileInitializationInfo result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetInitializationInfoAsync(hiModelright, hiModelLeft, deviceID, hcpUserId, storeId, fswPatientGuid);
            }

            return result;
        }

        /// <summary>
        /// register a mobile with cloud service account.
        /// </summary>
        /// <param name="deviceInfo">the mobile device that to register.</param>
        /// <returns>the unique device ID.</returns>
        public static async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments deviceInfo)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.RegisterMobileDeviceAsync(deviceInfo);
            }

            return result;
        }

        /// <summary>
        /// register a mobile with cloud service account.
        /// </summary>
        /// <param name="deviceInfo">the mobile device that to register.</param>
        /// <returns>the unique device ID.</returns>
        public static async Task<string> RegisterMobileDeviceAsyncV2(MobileDeviceWithHearingInstruments deviceInfo)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.RegisterMobileDeviceAsyncV2(deviceInfo);
            }

            return result;
        }

        /// <summary>
        /// register mobile and HIs login to cloud.
        /// </summary>
        /// <param name="deviceInfoWithHI">the mobile device with HI info that to register.</param>
        /// <returns>the login status.</returns>
        public static async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments deviceInfoWithHI)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.RegisterMobileDeviceWithHIAsync(deviceInfoWithHI);
            }

            return result;
        }

        /// <summary>
        /// register mobile and HIs login to cloud.
        /// </summary>
        /// <param name="deviceInfoWithHI">the mobile device with HI info that to register.</param>
        /// <returns>the login status.</returns>
        public static async Task<bool> RegisterMobileDeviceWithHIAsyncV2(MobileDeviceWithHearingInstruments deviceInfoWithHI)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.RegisterMobileDeviceWithHIAsyncV2(deviceInfoWithHI);
            }

            return result;
        }

        /// <summary>
        /// update Mobile device with PNS Handle (and last connect time).
        /// </summary>
        /// <param name="deviceInfo">account info which needs to be updated (UUID, hiid, time zone info).</param>
        /// <returns>update status.</returns>
        public static async Task<bool> UpdatePNSHandleAsync(MobileDevice deviceInfo)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdatePNSHandleAsync(deviceInfo);
            }

            return result;
        }

        /// <summary>
        /// update app info such as Language, Last connect time, Timzonefferset.
        /// </summary>
        /// <param name="deviceInfo">The device information.</param>
        /// <returns>update status.</returns>
        public static async Task<bool> UpdateMobileDeviceInfoAsync(MobileDevice deviceInfo)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdateMobileDeviceInfoAsync(deviceInfo);
            }

            return result;
        }

        /// <summary>
        /// update the App Language in Azure.
        /// </summary>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="language">The language.</param>
        /// <returns>update status.</returns>
        public static async Task<bool> UpdateLanguageAsync(string deviceID, string language)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdateLanguageAsync(deviceID, language);
            }

            return result;
        }

        /// <summary>
        /// Remote Service Update.
        /// </summary>
        /// <param name="packageData">Encrypted RSR Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<string> SubmitRemoteServiceRequestAsync(string packageData)
        {
            string result = null;
            // Every wrapper below follows the same pattern: a fresh agent per call, SetBaseAddress
            // before the request, and disposal after the await. A missing base URI therefore
            // throws before any network traffic.
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The payload is passed through as given; this wrapper does not encode or validate
                // it.
                result = await agent.SubmitRemoteServiceRequestAsync(packageData);
            }

            return result;
        }

        /// <summary>
        /// Remote Service Request api.
        /// </summary>
        /// <param name="packageData">Encrypted RSR Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<string> SubmitRemoteServiceRequestAsyncV2(string packageData)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The V2 variant calls a separate agent method; both variants send to the
                // currently configured base URI.
                result = await agent.SubmitRemoteServiceRequestAsyncV2(packageData);
            }

            return result;
        }

        /// <summary>
        /// Return pending remote service request (Status value is one of “93-Sent to App”, “93-Sent to Phone” or “95-In Progress”).
        /// It returns the entire current state of the RSR payload. Includes RSR ID, HI Info, Status etc.
        /// </summary>
        /// <param name="hiModelright">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelLeft">Bluetooth Address (Needed only for binaural status sync) of left HI.</param>
        /// <returns>The pending remote service request.</returns>
        public static async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteServiceRequestDataModel> result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The right and left models are forwarded in that order; swapping the arguments
                // swaps the ears for the service.
                result = await agent.GetRemoteServiceRequestsAsync(hiModelright, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Return pending remote service request (Status value is one of “93-Sent to App”, “93-Sent to Phone” or “95-In Progress”).
        /// It returns the entire current state of the RSR payload. Includes RSR ID, HI Info, Status etc.
        /// </summary>
        /// <param name="hiModelright">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelLeft">Bluetooth Address (Needed only for binaural status sync) of left HI.</param>
        /// <returns>The pending remote service request.</returns>
        public static async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsyncV2(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteServiceRequestDataModel> result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetRemoteServiceRequestsAsyncV2(hiModelright, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Handshake message to fetch the current status of a given RSR ID. RSR status value is one of
        /// <para>
        /// “92-Received” = Indicates the RSR has been received and stored,
        /// </para>
        /// <para>
        /// “99-Implemented” = Implemented on HI,
        /// </para>
        /// <para>
        /// “98-Cancelled” = Stopped/Revoked,
        /// </para>
        /// <para>
        /// “96-Failed to Implement” = Implementation on HI by the FSW failed,
        /// </para>
        /// <para>
        /// “97-Archived” = Archived by cloud service; indicates the RSR package is not available at the specified location within the RSR package.
        /// </para>.
        /// </summary>
        /// <param name="remoteServiceRequestId">The remote service request Id.</param>
        /// <param name="hiID">Right/Binaural HI ID.</param>
        /// <param name="bleAddress">The Bluetooth address, i.e. address for the Bluetooth Accessory receiving the RSR.</param>
        /// <param name="includeRSRPackage">if it is needed to return the package content as well.</param>
        /// <param name="payloadType">if it is null, it will return the status for all the pending requests.</param>
        /// <returns>the status.</returns>
        public static async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string remoteServiceRequestId, string hiID, string bleAddress, bool includeRSRPackage = false, RemotePackageDataTypeRSR? payloadType = null)
        {
            RemoteServiceRequestMobileStatusModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // A null payloadType is passed on as null rather than defaulting to a specific
                // type.
                result = await agent.GetRemoteServiceRequestCurrentStatusAsync(remoteServiceRequestId, hiID, bleAddress, includeRSRPackage, payloadType);
            }

            return result;
        }

        /// <summary>
        /// For uploading activity data of the patient.
        /// </summary>
        /// <param name="adlPackageData">Encrypted ADL Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> SubmitAdlDataAsync(string adlPackageData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Returns false when the agent reports failure; exceptions are not caught here.
                result = await agent.SubmitAdlDataAsync(adlPackageData);
            }

            return result;
        }

        /// <summary>
        /// For uploading activity data of the patient.
        /// </summary>
        /// <param name="adlPackageData">Encrypted ADL Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> SubmitAdlDataAsyncV2(string adlPackageData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.SubmitAdlDataAsyncV2(adlPackageData);
            }

            return result;
        }

        /// <summary>
        /// For uploading diagnostics data from HI.
        /// </summary>
        /// <param name="dhrContentData">Encrypted DHR Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> SubmitDhrDataAsync(string dhrContentData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.SubmitDhrDataAsync(dhrContentData);
            }

            return result;
        }

        /// <summary>
        /// MyUsageUpload.
        /// </summary>
        /// <param name="myUsageDataPackage">Encrypted MU Payload in base 64.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> SubmitMyUsageAsync(string myUsageDataPackage)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.SubmitMyUsageAsync(myUsageDataPackage);
            }

            return result;
        }

        /// <summary>
        /// Return MyUsageData.
        /// </summary>
        /// <param name="hiModelRight">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelLeft">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Left HI.</param>
        /// <param name="from">From date time.</param>
        /// <param name="to">The end time.</param>
        /// <param name="deviceID">deviceID for getting the phone battery usage.</param>
        /// <returns>the MyUsageCollection.</returns>
        public static async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, DateTimeOffset from, DateTimeOffset to, string deviceID)
        {
            MyUsageCollection result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The from and to offsets are forwarded unchanged; no ordering check between them
                // is made here.
                result = await agent.GetMyUsageAsync(hiModelRight, hiModelLeft, from, to, deviceID);
            }

            return result;
        }

        /// <summary>
        /// Handshake message to fetch the MyUsage report detail data of the HI.
        /// </summary>
        /// <param name="myUsageID">MyUsage detail id.</param>
        /// <param name="hiModel">Right/Binaural HI ID which has to be got.</param>
        /// <returns>the MyUsage detail data.</returns>
        public static async Task<string> GetMyUsageDetailsAsync(string myUsageID, HearingInstrumentDataModel hiModel)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetMyUsageDetailsAsync(myUsageID, hiModel);
            }

            return result;
        }

        /// <summary>
        /// Check if remote optimization capability is available.
        /// </summary>
        /// <returns>The service availability status.</returns>
        public static async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Needs only the configured base URI and token, with no instrument data.
                result = await agent.IsRemoteOptimizationServiceAvailableAsync();
            }

            return result;
        }

        /// <summary>
        /// Check if a Provider can perform a remote optimization on the given HI.
        /// </summary>
        /// <param name="hiData">Right/Binaural HI ID which has to be validated.</param>
        /// <returns>Returns the overall status.</returns>
        public static async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hiData);
            }

            return result;
        }

        /// <summary>
        /// Update HI remote fine tuning indicator.
        /// </summary>
        /// <param name="HIID">HI ID which has to be updated.</param>
        /// <param name="BTAddress">HI Bluetooth address which has to be updated.</param>
        /// <param name="RFTInd">remote fine tuning indicator.</param>
        /// <param name="PatientID">the Patient ID.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> UpdateHIRFTIndicator(string HIID, string BTAddress, bool RFTInd, string PatientID)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The parameters are forwarded in the order given here; the agent takes the same
                // order.
                result = await agent.UpdateHIRFTIndicator(HIID, BTAddress, RFTInd, PatientID);
            }

            return result;
        }

        /// <summary>
        /// Request for Stopping/Revoking 'Remote Fine tuning'.
        /// </summary>
        /// <param name="rftID">Remote Fine Tuning Provider package ID (CloudDHubRFTID).</param>
        /// <param name="status">Remote Fine tuning Status enum value for requesting operation.</param>
        /// <param name="hiModelright">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelleft">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Left HI.</param>
        /// <returns>Returns the update status.</returns>
        public static async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftID, RFTStatus status, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Both ear models are sent together with the status in one request.
                result = await agent.UpdateRemoteFineTuningStatusAsync(rftID, status, hiModelright, hiModelleft);
            }

            return result;
        }

        /// <summary>
        /// Update status of Remote Fine-tuning I-point Id details to cloud.
        /// </summary>
        /// <param name="hiModelright">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelleft">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Left HI.</param>
        /// <returns>Returns the update status.</returns>
        public static async Task<bool> UpdateCurrentRFTDetailsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdateCurrentRFTDetailsAsync(hiModelright, hiModelleft);
            }

            return result;
        }

        /// <summary>
        /// Get Remote Fine-tuning message for patient from dispenser to cloud.
        /// </summary>
        /// <param name="rftID">Remote Fine-tuning Id for which the message has to be fetched.</param>
        /// <param name="hiModel">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc).</param>
        /// <returns>Returns the message.</returns>
        public static async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftID, HearingInstrumentDataModel hiModel)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetRemoteFineTuningDispenserMessageAsync(rftID, hiModel);
            }

            return result;
        }

        /// <summary>
        /// Submit Remote Fine-tuned package content to cloud.
        /// </summary>
        /// <param name="rftID">CloudDHub.ID generated for the HI on provider’s side during Remote Fine-Tuning Service Initiation.</param>
        /// <param name="hiModelright">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Right HI.</param>
        /// <param name="hiModelleft">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc) of Left HI.</param>
        /// <returns>Returns the RFT package content.</returns>
        public static async Task<string> GetRemoteFineTuningPackageAsync(string rftID, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetRemoteFineTuningPackageAsync(rftID, hiModelright, hiModelleft);
            }

            return result;
        }

        /// <summary>
        /// Get the latest Remote Fine-tuning package content from cloud.
        /// </summary>
        /// <param name="hiModelright">The HI model righ.</param>
        /// <param name="hiModelLeft">The HI model left.</param>
        /// <returns>
        /// Returns the matching RFT package.
        /// </returns>
        public static async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteFineTuningDataModel> result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetLatestRemoteFineTuningDataAsync(hiModelright, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Get the first and last Remote Fine-tuning package content from cloud.
        /// </summary>
        /// <param name="hiModelright">The HI model righ.</param>
        /// <param name="hiModelLeft">The HI model left.</param>
        /// <returns>
        /// Returns the list of matching Remote Fine-tuning packages.
        /// </returns>
        public static async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackagesAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteFineTuningDataModel> result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetFirstAndLastRemoteFineTuningPackagesAsync(hiModelright, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Sends the request to the cloud service and gets the hearing instrument challenge.
        /// </summary>
        /// <returns>HI Challenge Token.</returns>
        public static async Task<string> GetHearingInstrumentsChallengeAsync()
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The challenge obtained here is later answered through ValidateHIChallengeAsync.
                result = await agent.GetHearingInstrumentsChallengeAsync();
            }

            return result;
        }

        /// <summary>
        /// To be called after the app hi validation is successfull from the SDK. App should sent the JWT token to validate the response.
        /// </summary>
        /// <param name="challengeResponse">Challenge response with necessary details.</param>
        /// <returns>true if Azure validation is successful else false.</returns>
        public static async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Returns false when validation fails, the same value as the initial result.
                result = await agent.ValidateHIChallengeAsync(challengeResponse);
            }

            return result;
        }

        /// <summary>
        /// Gets the latest consent.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <returns>the latest consent.</returns>
        public static async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode = null, string stateCode = null)
        {
            ConsentModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // A null stateCode is forwarded as null.
                result = await agent.GetLatestConsentAsync(language, hiModelRight, hiModelLeft, deviceID, countryCode, stateCode);
            }

            return result;
        }

        /// <summary>
        /// Gets the latest consent.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <param name="hcpUserId">The idHCPUserID to look for.</param>
        /// <param name="storeId">The idStore to look for.</param>
        /// <returns>the latest consent.</returns>
        public static async Task<ConsentModel> GetLatestConsentAsyncV2(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode, string stateCode = null, string hcpUserId = null, string storeId = null)
        {
            ConsentModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The V2 lookup additionally forwards the HCP user and store IDs, both null by
                // default.
                result = await agent.GetLatestConsentAsyncV2(language, hiModelRight, hiModelLeft, deviceID, countryCode, stateCode, hcpUserId, storeId);
            }

            return result;
        }

        /// <summary>
        /// Gets the patient consented information.
        /// </summary>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="hiModel">The hi model.</param>
        /// <returns>the user consent information.</returns>
        public static async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            ConsentModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetPatientConsentedInfoAsync(deviceID, hiModel);
            }

            return result;
        }

        /// <summary>
        /// Check whether a patient has a valid consent & get information of which are the LDAT collected on cloud.
        /// A valid consent must be present for every HIMP package upload to return successful.
        /// </summary>
        /// <param name="deviceID">Active mobile application phones uuid.</param>
        /// <param name="hiModel">HI Info (HD HI ID, Bluetooth Address, Patient ID (Azure GUID) etc).</param>
        /// <returns>the user consent information.</returns>
        public static async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            ConsentModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetPatientConsentStatusAsync(deviceID, hiModel);
            }

            return result;
        }

        /// <summary>
        /// pass patient selected consent status(mandate, optional, update) for cloud and returns the status value.
        /// </summary>
        /// <param name="patientName">The patient Name.</param>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="language">The language.</param>
        /// <param name="optionalConsent">The optional consent string (should be seperated by '.' symbol).</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <returns>the submit consent status.</returns>
        public static async Task<bool> SubmitPatientConsent(string patientName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode = null, string stateCode = null)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // This overload has a single name, so it is sent as the first name with a null
                // last name, and null HCP user and store IDs.
                return await agent.SubmitPatientConsent(patientName, null, consentID, status, hiModelRight, hiModelLeft, deviceID, language, optionalConsent, countryCode, stateCode, null, null);
            }
        }

        /// <summary>
        /// pass patient selected consent status(mandate, optional, update) for cloud and returns the status value.
        /// </summary>
        /// <param name="patientName">The patient Name.</param>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="language">The language.</param>
        /// <param name="optionalConsent">The optional consent string (should be seperated by '.' symbol).</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <returns>the submit consent status.</returns>
        public static async Task<PatientModel> SubmitPatientConsentV2(string patientName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode = null)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The shorter V2 overload sends no FSW patient GUID, treats the patient as not a
                // Noah patient and uses 0 as the FSW patient ID.
                return await agent.SubmitPatientConsentV2(patientName, null, consentID, status, hiModelRight, hiModelLeft, deviceID, language, optionalConsent, countryCode, stateCode, null, null, null, false, 0);
            }
        }

        /// <summary>
        /// pass patient selected consent status(mandate, optional, update) for cloud and returns the status value.
        /// </summary>
        /// <param name="patientfirstName">The patient FirstName.</param>
        /// <param name="patientLastName">The patient LastName.</param>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="language">The language.</param>
        /// <param name="optionalConsent">The optional consent string (should be seperated by '.' symbol).</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <param name="hcpUserId">The idHCPUserID to look for.</param>
        /// <param name="storeId">The idStore to look for.</param>
        /// <returns>The consent status.</returns>
        public static async Task<bool> SubmitPatientConsent(string patientfirstName, string patientLastName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode = null, string hcpUserId = null, string storeId = null)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Passes every argument through unchanged, including null optional ones.
                return await agent.SubmitPatientConsent(patientfirstName, patientLastName, consentID, status, hiModelRight, hiModelLeft, deviceID, language, optionalConsent, countryCode, stateCode, hcpUserId, storeId);
            }
        }

        /// <summary>
        /// pass patient selected consent status(mandate, optional, update) for cloud and returns the status value.
        /// </summary>
        /// <param name="patientfirstName">The patient FirstName.</param>
        /// <param name="patientLastName">The patient LastName.</param>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="language">The language.</param>
        /// <param name="optionalConsent">The optional consent string (should be seperated by '.' symbol).</param>
        /// <param name="countryCode">The country code to look for.</param>
        /// <param name="stateCode">The state code to look for.</param>
        /// <param name="hcpUserId">The idHCPUserID to look for.</param>
        /// <param name="storeId">The idStore to look for.</param>
        /// <param name="fswPatientGUID">The fsw Patient GUID to look for.</param>
        /// <param name="isNoahPatient">Whether the patient is a Noah patient.</param>
        /// <param name="fswPatientID">The fsw Patient ID.</param>
        /// <returns>The consent status.</returns>
        public static async Task<PatientModel> SubmitPatientConsentV2(string patientfirstName, string patientLastName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode = null, string hcpUserId = null, string storeId = null, string fswPatientGUID = null, bool? isNoahPatient = null, int? fswPatientID = null)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Null isNoahPatient becomes false and null fswPatientID becomes 0, so the agent
                // cannot tell an absent value from false or 0.
                return await agent.SubmitPatientConsentV2(patientfirstName, patientLastName, consentID, status, hiModelRight, hiModelLeft, deviceID, language, optionalConsent, countryCode, stateCode, hcpUserId, storeId, fswPatientGUID, isNoahPatient.GetValueOrDefault(), fswPatientID.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Update the patient consent on cloud.
        /// </summary>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <returns>the status.</returns>
        public static async Task<bool> UpdatePatientConsent(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The V1 and V2 updates call different agent methods with identical arguments.
                result = await agent.UpdatePatientConsent(consentID, status, deviceID, hiModelRight, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Update the patient consent on cloud.
        /// </summary>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <returns>the status.</returns>
        public static async Task<bool> UpdatePatientConsentV2(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdatePatientConsentV2(consentID, status, deviceID, hiModelRight, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Update the patient consent on cloud.
        /// </summary>
        /// <param name="consentID">The consent ID.</param>
        /// <param name="optionalConsents">The optional consents.</param>
        /// <param name="deviceID">The device ID.</param>
        /// <param name="hiModelRight">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <returns>
        /// the status.
        /// </returns>
        public static async Task<bool> UpdateOptionalConsentsAsync(string consentID, string optionalConsents, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The public name ends in Async while the agent method does not; both update the
                // optional consents.
                result = await agent.UpdateOptionalConsents(consentID, optionalConsents, deviceID, hiModelRight, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Updates the cochlear pairing information.
        /// </summary>
        /// <param name="pairingInformation">The pairing information.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> UpdateCochlearPairingInformation(CochlearPairingInfoModel pairingInformation)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The pairing model is forwarded without checks here.
                result = await agent.UpdateCochlearPairingInformation(pairingInformation);
            }

            return result;
        }

        /// <summary>
        /// Gets the RFU release notes asynchronous.
        /// </summary>
        /// <param name="languageCode">The language code.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="hiModelright">The hi model right.</param>
        /// <param name="hiModelleft">The hi model left.</param>
        /// <returns>the RFU release note.</returns>
        public static async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            List<RFUReleaseNotesDataModel> result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The language code and firmware version are forwarded as strings without
                // validation.
                result = await agent.GetRFUReleaseNotesAsync(languageCode, firmwareVersion, hiModelright, hiModelleft);
            }

            return result;
        }

        /// <summary>
        /// updates RFU HI status.
        /// </summary>
        /// <param name="rfuDataModel">The rfu data model.</param>
        /// <returns>the rfu status.</returns>
        public static async Task<bool> UpdateRFUHIStatusAsync(RemoteFirmwareUpdateDataModel rfuDataModel)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdateRFUHIStatusAsync(rfuDataModel);
            }

            return result;
        }

        /// <summary>
        /// Request cloud for the latest firmware package details eligible for the connected HI based on up to date information.
        /// </summary>
        /// <param name="rfuID">The RFU ID.</param>
        /// <param name="rightHI">The right hearing instrument model.</param>
        /// <param name="leftHI">The left hearing instrument model.</param>
        /// <returns>the latest firmware package.</returns>
        public static async Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string rfuID, HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // Returning inside the using block still disposes the agent after the await
                // completes.
                return await agent.DownloadRFUAsync(rfuID, rightHI, leftHI);
            }
        }

        /// <summary>
        /// Gets the RFU HI status.
        /// </summary>
        /// <param name="rightHI">The right hearing instrument data model.</param>
        /// <param name="leftHI">The left hearing instrument data model.</param>
        /// <param name="DeviceID">The device ID.</param>
        /// <returns>Returns the RFU packages.</returns>
        public static async Task<List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI, string DeviceID = null)
        {
            // The empty list is replaced by the agent's result, so the method returns whatever the
            // agent returns, null included.
            List<RemoteFirmwareUpdateDataModel> result = new List<RemoteFirmwareUpdateDataModel>();
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetRFUHIStatusAsync(rightHI, leftHI, DeviceID);
            }

            return result;
        }

        /// <summary>
        /// Check if remote firmware update is feasible and the end users country-code is whitelisted.
        /// </summary>
        /// <returns>the status.</returns>
        public static async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.IsRemoteFirmwareUpdateServiceAvailableAsync();
            }

            return result;
        }

        /// <summary>
        /// Check if a Dispenser can actually perform remote firmware update on the given HI.
        /// </summary>
        /// <param name="hiData">The hi data.</param>
        /// <returns>HI specific overall status.</returns>
        public static async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.CanPerformRemoteFirmwareUpdateOnGivenHIAsync(hiData);
            }

            return result;
        }

        /// <summary>
        /// Gets the dispenser Contact Details.
        /// </summary>
        /// <param name="hiModel">The hi model.</param>
        /// <returns>the dispenser details.</returns>
        public static async Task<DispenserModel> GetDispenserContactDetailsAsync(HearingInstrumentDataModel hiModel)
        {
            DispenserModel dispenser = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The agent method called here has no Async suffix, unlike this wrapper. Renaming
                // one side does not rename the other.
                dispenser = await agent.GetDispenserContactDetails(hiModel);
            }

            return dispenser;
        }

        /// <summary>
        /// Gets the fitting rating.
        /// </summary>
        /// <param name="hiModelright">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <returns>the ratings model.</returns>
        public static async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            RemoteFineTuningRatingsModel result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.GetFittingRatingAsync(hiModelright, hiModelLeft);
            }

            return result;
        }

        /// <summary>
        /// Updates the fitting rating asynchronously.
        /// </summary>
        /// <param name="hiModelright">The hi model right.</param>
        /// <param name="hiModelLeft">The hi model left.</param>
        /// <param name="updateData">The update data.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, RemoteFineTuningRatingsModel updateData)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.UpdateFittingRatingAsync(hiModelright, hiModelLeft, updateData);
            }

            return result;
        }

        /// <summary>
        /// Get license for the client requested.
        /// </summary>
        /// <param name="request">Conatains the application & OS details.</param>
        /// <returns>The license string received from cloud service.</returns>
        public static async Task<string> GetClientLicenseAsync(AppLicenseRequestModel request)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The license request needs the base URI set like every other operation.
                result = await agent.GetClientLicenseAsync(request);
            }

            return result;
        }

        /// <summary>
        /// Renew license for the expired license string passed.
        /// </summary>
        /// <param name="expiredLicense">The expired license string received from cloud service.</param>
        /// <returns>The license string received from cloud service.</returns>
        public static async Task<string> RenewClientLicenseAsync(string expiredLicense)
        {
            string result = null;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The expired license string is sent back as given to obtain a renewed one.
                result = await agent.RenewClientLicenseAsync(expiredLicense);
            }

            return result;
        }

        /// <summary>
        /// Gets if the Telekey is enabled in Noahlink on the dispensers device.
        /// </summary>
        /// <param name="hiModel">The given hi model.</param>
        /// <returns>Returns status.</returns>
        public static async Task<bool> IsTelekeyEnabledAsync(HearingInstrumentDataModel hiModel)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                result = await agent.IsTelekeyEnabledAsync(hiModel);
            }

            return result;
        }

        /// <summary>
        /// sends the HI (DHub) factory reset message to cloud.
        /// </summary>
        /// <param name="rightHI">The right hi model.</param>
        /// <param name="leftHI">The left hi model.</param>
        /// <returns>the success status.</returns>
        public static async Task<bool> HIFactoryResetAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The agent is disposed after the returned task completes, not when the method
                // first yields.
                return await agent.HIFactoryResetAsync(rightHI, leftHI);
            }
        }

        /// <summary>
        /// Gets the hi messages.
        /// </summary>
        /// <param name="hiMsgModel">The hi message model.</param>
        /// <returns>the hi messages.</returns>
        public static async Task<HIMessageCollection> GetHIMessagesAsync(HIMessageModel hiMsgModel)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The agent is disposed only after the messages have been received.
                return await agent.GetHIMessagesAsync(hiMsgModel);
            }
        }

        /// <summary>
        /// Updates the message acknowledgement.
        /// </summary>
        /// <param name="hiMsgStatusUpdateModel">The hi message status update model.</param>
        /// <returns>the update status.</returns>
        public static async Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMsgStatusUpdateModel)
        {
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The result is returned from inside the using block; the agent is still disposed
                // afterwards.
                return await agent.UpdateHIMessageStatusAsync(hiMsgStatusUpdateModel);
            }
        }

        /// <summary>
        /// Submits self fitting package.
        /// </summary>
        /// <param name="packageContent">The package content.</param>
        /// <returns>the submit status.</returns>
        public static async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
        {
            bool result = false;
            using (var agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                // The package content is forwarded unchanged; false is returned when the agent
                // reports failure.
                result = await agent.SubmitSelfFittingDataAsync(packageContent);
            }

            return result;
        }

        /// <summary>
        /// Sets the base address.
        /// </summary>
        /// <param name="agent">cloud agent.</param>
        private static void SetBaseAddress(CloudAgentMobile agent)
        {
            // Every operation except the discovery lookups goes through this check. A null, empty
            // or whitespace base URI throws a ServiceException with BadRequest, so one of the
            // SetBaseURI overloads (or a successful SetRegionSpecificURIAsync) must run first.
            if (string.IsNullOrWhiteSpace(_BaseURI))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "SetBaseURI method should be called by passing Cloud Service URL before performing any operations", null, null);
            }

            // A null agent passes the base URI check and then does nothing, without an exception.
            if (agent != null)
            {
                // An empty headers dictionary is treated like no headers, so the two-argument
                // overload on the agent is used. After SetDefaultHeaders has run, the dictionary
                // always holds at least the three default entries.
                if (_headers != null && _headers.Any())
                {
                    // The current static token is handed to each new agent, so a token refreshed
                    // by an earlier call is used by every later one.
                    agent.SetBaseURI(_BaseURI, _headers, _Token);
                }
                else
                {
                    agent.SetBaseURI(_BaseURI, _Token);
                }
            }
        }

        /// <summary>
        /// OnErrorOccured.
        /// </summary>
        /// <param name="exception">cloud service exception.</param>
        private static void CloudAgent_OnErrorOccurred(ServiceException exception)
        {
            try
            {
                // The property getter is read twice, once here and once inside the task, so a
                // callback set to null in between can still be read as null inside the task.
                if (OnErrorCallback != null)
                {
                    // The callback runs on a thread-pool task that is not awaited, so the thread
                    // reporting the error continues without waiting. An exception thrown by the
                    // callback stays inside that task and is not caught by the surrounding catch.
                    Task.Run(() =>
                      {
                          OnErrorCallback(exception);
                      });
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
                // Do Not pass
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        /// <summary>
        /// CloudAgentMobile_OnTokenChanged.
        /// </summary>
        /// <param name="token">The token.</param>
        private static void CloudAgentMobile_OnTokenChanged(Token token)
        {
            // The cache is updated before subscribers are notified, so a subscriber that starts a
            // new call already gets the new token.
            _Token = token;
            // With no subscribers, the token is still cached.
            OnTokenChanged?.Invoke(token);
        }

        /// <summary>
        /// Sets the default headers.
        /// </summary>
        /// <param name="subscriptionKey">The subscription key.</param>
        private static void SetDefaultHeaders(string subscriptionKey)
        {
            // When no headers were supplied, a fresh dictionary is created. Otherwise the defaults
            // are added into the dictionary object the caller passed in, since it was stored by
            // reference.
            if (_headers == null)
            {
                _headers = new Dictionary<string, string>();
            }

            // Client_Version is added only when absent, so a value the caller supplied in the
            // headers dictionary takes precedence over the default.
            if (!_headers.Keys.Any(a => a == "Client_Version"))
            {
                _headers.Add("Client_Version", "APP_3.2");
            }

            // The API version header is also added only when absent, which lets a caller pin a
            // different version through the headers argument.
            if (!_headers.Keys.Any(a => a == "X-GN-API-Version"))
            {
                _headers.Add("X-GN-API-Version", "2020-02-01");
            }

            // The subscription key is always assigned by indexer, so each SetBaseURI call replaces
            // the previous key. A null key is stored as a null value, not skipped.
            _headers["X-GN-Subscription-Key"] = subscriptionKey;
        }
    }
}
