/*
 * Wraps device-facing service calls around the static HttpHelperMethods helper and holds the token
 * they share. A SetBaseURI overload or a constructor points the helper at a base URI and drops the
 * stored token when that URI changes; a license login then stores a Token. Most calls pack their
 * inputs into a string dictionary named cookie or into a request body, send _Token.AccessToken
 * with GNOS authentication to a relative path, and pass the reply through ValidateAndThrow. The
 * token is static, so every instance and the refresh callback registered with the helper read and
 * replace one value, and calls that read it need a prior login.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using System.Linq;

namespace CyveZo.XPlatform.CloudAgentMobile
{
    /// <summary>
    /// Instances carry no per-call state of their own apart from the dispose flag. The token and
    /// the helper's base URI are static, so two instances aimed at different base URIs overwrite
    /// each other's session.
    /// </summary>
    internal class CloudAgentMobile : IDisposable
    {
        /// <summary>
        /// Shared by every instance and by the static refresh callback. LoginAsync, the refresh in
        /// HttpHelperMethods_ValidateToken and the token-taking SetBaseURI overloads set it.
        /// ValidateAndResetToken clears it to null when the base URI changes. Any method that reads
        /// _Token.AccessToken throws a NullReferenceException while it is null.
        /// </summary>
        static Token _Token;
        #region Constructors

        /// <summary>
        /// Runs once, before the first use of the type. The helper therefore has the refresh
        /// delegate even if only static members of this class are touched.
        /// </summary>
        static CloudAgentMobile()
        {
            HttpHelperMethods.ValidateToken = HttpHelperMethods_ValidateToken;
        }

        /// <summary>
        /// Reassigns the same delegate, which overwrites any other delegate placed on
        /// HttpHelperMethods.ValidateToken since then. It also clears the helper's last recorded
        /// response. The base URI and the token are left unchanged.
        /// </summary>
        public CloudAgentMobile()
        {
            // Re-registering here puts this class's refresh logic back on the shared helper if
            // something else replaced it after the static constructor ran.
            HttpHelperMethods.ValidateToken = HttpHelperMethods_ValidateToken;
            HttpHelperMethods.ClearLastServiceResponse();
        }
        /// <summary>
        /// This constructor does not reassign the ValidateToken delegate; it relies on the static
        /// constructor for that.
        /// </summary>
        public CloudAgentMobile(string baseUrl)
        {
            HttpHelperMethods.ClearLastServiceResponse();
            // Must run before SetBaseURI. The comparison is against the helper's previous URI, so
            // setting the new URI first would always match and keep a token issued for another
            // environment.
            ValidateAndResetToken(baseUrl);
            HttpHelperMethods.SetBaseURI(baseUrl);
        }

        /// <summary>
        /// Signature to keep API Client changes 
        /// </summary>
        /// <param name="baseURI"></param>
        internal void SetBaseURI(string baseURI)
        {
            // Same order as the constructor: compare with the old URI first, then store the new
            // one.
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI);
        }

        /// <summary>
        /// Signature to keep API Client changes 
        /// </summary>
        /// <param name="baseURI"></param>
        internal void SetBaseURI(string baseURI, Token token)
        {
            // The reset runs first, so the token passed in is kept even when the URI changed and
            // the reset had just cleared the old one.
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI);
            // The supplied token is stored without validation. A null argument leaves the class in
            // the same state as after a reset.
            _Token = token;
        }

        /// <summary>
        /// Signature to keep API Client changes 
        /// </summary>
        /// <param name="baseURI"></param>
        /// <param name="headers"></param>
        internal void SetBaseURI(string baseURI, IDictionary<string, string> headers)
        {
            // Forwards the headers to the helper together with the URI. As with the other
            // overloads, the token is cleared only when the URI differs from the one already set.
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI, headers);
        }

        /// <summary>
        /// Signature to keep API Client changes 
        /// </summary>
        /// <param name="baseURI"></param>
        /// <param name="headers"></param>
        internal void SetBaseURI(string baseURI, IDictionary<string, string> headers, Token token)
        {
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI, headers);
            // The token is assigned after both the reset and the URI change, so it becomes the
            // session for the new URI.
            _Token = token;
        }

        #endregion

        /// <summary>
        /// Builds the lookup path from the country code, for example countryCode "DK" gives
        /// "country/DK". The discovery URL is passed per call and _Token is not read, so this works
        /// before any login or base URI has been set.
        /// </summary>
        internal async Task<GNOSEndpoints> GetCountrySpecificEndpointsAsync(string discoveryURL, string countryCode, string environment, string apiVersion)
        {
            GNOSEndpoints gnosEndpoints = await HttpHelperMethods.GetRegionalEndpointsAsync<GNOSEndpoints>(discoveryURL, $"country/{countryCode}", environment, apiVersion);
            return HttpHelperMethods.ValidateAndThrow(gnosEndpoints);
        }

        /// <summary>
        /// Same lookup as the country variant, with the path segment "hearinginstruments/{hiid}",
        /// for example hiid "A1" gives "hearinginstruments/A1". No token is needed.
        /// </summary>
        internal async Task<GNOSEndpoints> GetHISpecificEndpointsAsync(string discoveryURL, string hiid, string environment, string apiVersion)
        {
            GNOSEndpoints gnosEndpoints = await HttpHelperMethods.GetRegionalEndpointsAsync<GNOSEndpoints>(discoveryURL, $"hearinginstruments/{hiid}", environment, apiVersion);
            return HttpHelperMethods.ValidateAndThrow(gnosEndpoints);
        }
        /// <summary>
        /// Validates the token, maintained for every BaseURL setting, Was added to the test case, where in same process but different URL objects (environments) were being tested.
        /// </summary>
        /// <param name="baseURI"></param>
        internal void ValidateAndResetToken(string baseURI)
        {
            // The token is cleared when no base URI is stored yet, or when the stored one differs
            // ignoring case. For example "Env1" against "env1" keeps the token, while "Env1"
            // against "Env2" clears it. The comparison is ordinal, so a trailing slash present on
            // only one side also counts as a change.
            if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI) || !HttpHelperMethods.BaseURI.Equals(baseURI, StringComparison.OrdinalIgnoreCase))
            {
                _Token = null;
            }
        }
        /// <summary>
        /// Installed as HttpHelperMethods.ValidateToken and returns the access token to use. When
        /// IsTokenExpired reports expiry, it sends the refresh token with no authentication to the
        /// device token path, stores the reply and notifies TokenChanged. Otherwise it returns the
        /// current access token untouched. _Token must be non-null before this runs.
        /// </summary>
        internal static async Task<string> HttpHelperMethods_ValidateToken()
        {
            bool isTokenExpired = await IsTokenExpired();
            if (isTokenExpired)
            {
                Dictionary<string, string> cookie = new Dictionary<string, string>();
                // The refresh token travels as an entry of the cookie dictionary, not as
                // credentials; the credential argument is null and the authentication type is
                // None.
                cookie.Add("RefreshToken", _Token.RefreshToken);
                var response = await HttpHelperMethods.GetDataAsync<Token>(null, AuthenticationType.None, "gnos/api/device/token", cookie);
                // The reply replaces _Token before it is validated. After a rejected refresh,
                // _Token holds that reply, which may be null, instead of the previous token.
                _Token = response;
                // A null result from ValidateAndThrow is turned into a ServiceException carrying
                // HTTP 401, so callers see an authorization failure instead of a null token.
                if (HttpHelperMethods.ValidateAndThrow(_Token) == null)
                    throw new ServiceException(System.Net.HttpStatusCode.Unauthorized, "UnAuthorized");
                // Subscribers hear only about refreshes done here; LoginAsync and SetBaseURI
                // replace the token without raising this event. With no subscriber, the
                // null-conditional call skips the invocation.
                TokenChanged?.Invoke(_Token);
            }
            return _Token.AccessToken;
        }

        /// <summary>
        /// Checks in two stages. If the token's own IsExpired says it is still valid, the result is
        /// false and no request is made. If it says expired, the server's current time is fetched
        /// and the token is checked again against it, so a device clock running ahead of the server
        /// does not alone force a refresh.
        /// </summary>
        internal static async Task<bool> IsTokenExpired()
        {
            // Read outside the try block, so a null _Token throws here instead of being swallowed.
            var isTokenExpired = _Token.IsExpired;
            try
            {
                if (isTokenExpired)
                {
                    // Asks for the server time with no token and default(AuthenticationType), the
                    // enum's zero value. The result is converted to UTC before the comparison.
                    var dtsvc = await HttpHelperMethods.GetDataAsync<DateTimeOffset>(null, default(AuthenticationType), "gnos/api/dtsvc");
                    isTokenExpired = _Token.IsTokenExpired(dtsvc.UtcDateTime);
                }
            }
            catch { }
            return isTokenExpired;
        }

        /// <summary>
        /// The license text is UTF-8 encoded and then Base64 encoded before it is sent as Basic
        /// credentials. For example "abc" becomes bytes 61 62 63 and then "YWJj". The reply is
        /// stored and returned without validation, so a null reply clears the session.
        /// </summary>
        internal async Task<Token> LoginAsync(string license)
        {
            var response = await HttpHelperMethods.GetDataAsync<Token>(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(license)), AuthenticationType.Basic, "gnos/api/device/token");
            _Token = response;
            return _Token;
        }
        internal async Task<bool> InitializeAgentAsync(string license)
        {
            // LoginAsync has already stored the reply in _Token; assigning it again here leaves
            // the same value.
            Token response = await LoginAsync(license);
            _Token = response;
            // ValidateAndThrow gets a bool that is true only when a token arrived, so success is
            // reported as a flag instead of the token itself.
            return HttpHelperMethods.ValidateAndThrow(_Token != null);
        }

        internal async Task<Token> InitializeAgentForTokenAsync(string license)
        {
            Token response = await LoginAsync(license);
            _Token = response;
            // Same login as InitializeAgentAsync, but it returns the validated token, so a caller
            // can keep or persist it and later pass it back through SetBaseURI.
            return HttpHelperMethods.ValidateAndThrow(_Token);
        }
        /// <summary>
        /// Sends the identifying values of each connected instrument and of the device as cookie
        /// entries and returns the validated initialization info. An instrument passed as null
        /// contributes no keys, so a single-ear setup sends only the Right or only the Left trio.
        /// </summary>
        internal async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, string deviceID, string hcpUserId, string storeId, string fswPatientGuid)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            // The three optional identifiers use IsNullOrEmpty, so a whitespace-only value is
            // still sent. Many other methods here test with IsNullOrWhiteSpace instead. Their key
            // spellings, such as "hcpUserId", also differ from the "HCPUserID" and "StoreID" used
            // by the consent calls.
            if (!string.IsNullOrEmpty(hcpUserId))
            {
                cookie.Add("hcpUserId", hcpUserId);
            }
            if (!string.IsNullOrEmpty(storeId))
            {
                cookie.Add("storeId", storeId);
            }
            if (!string.IsNullOrEmpty(fswPatientGuid))
            {
                cookie.Add("fswPatientGuid", fswPatientGuid);
            }
            // DeviceID is added unconditionally, so a null deviceID is sent as a null value under
            // that key instead of being omitted.
            cookie.Add("DeviceID", deviceID);
            // Each key is added exactly once, so Dictionary.Add cannot hit a duplicate here.
            // Adding a second entry with an existing key would throw ArgumentException.
            MobileInitializationInfo info = await HttpHelperMethods.GetDataAsync<MobileInitializationInfo>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/initialize", cookie);
            return HttpHelperMethods.ValidateAndThrow(info);
        }
        /// <summary>
        /// Posts the device model and returns the DeviceID from the echoed model. A null reply
        /// becomes a null ID that is handed to ValidateAndThrow.
        /// </summary>
        internal async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments model)
        {
            MobileDeviceWithHearingInstruments response = await HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, MobileDeviceWithHearingInstruments>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/register", model);
            return HttpHelperMethods.ValidateAndThrow(response?.DeviceID);
        }

        /// <summary>
        /// Same flow as RegisterMobileDeviceAsync with the registerV2 path; request and reply types
        /// are unchanged.
        /// </summary>
        internal async Task<string> RegisterMobileDeviceAsyncV2(MobileDeviceWithHearingInstruments model)
        {
            MobileDeviceWithHearingInstruments response = await HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, MobileDeviceWithHearingInstruments>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/registerV2", model);
            return HttpHelperMethods.ValidateAndThrow(response?.DeviceID);
        }

        /// <summary>
        /// Success requires both a non-null reply and IsSuccess() on it. The combined bool, not the
        /// ServiceResponse, is what ValidateAndThrow sees.
        /// </summary>
        internal async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments model)
        {
            ServiceResponse response = await
                HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/hi", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Same request as RegisterMobileDeviceWithHIAsync, sent to the V2 path.
        /// </summary>
        internal async Task<bool> RegisterMobileDeviceWithHIAsyncV2(MobileDeviceWithHearingInstruments model)
        {
            ServiceResponse response = await
                HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/hi/V2", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Sends a PUT to the same path that RegisterMobileDeviceAsync posts to; the HTTP verb
        /// tells the two operations apart.
        /// </summary>
        internal async Task<bool> UpdatePNSHandleAsync(MobileDevice mobiledevice)
        {
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/register", mobiledevice);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Builds the same request as UpdatePNSHandleAsync; only the content of the MobileDevice
        /// the caller fills in differs.
        /// </summary>
        internal async Task<bool> UpdateMobileDeviceInfoAsync(MobileDevice mobiledevice)
        {
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/register", mobiledevice);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Wraps the two values in a new MobileDevice whose other properties keep their defaults,
        /// and sends it with the same PUT used for device updates.
        /// </summary>
        internal async Task<bool> UpdateLanguageAsync(string deviceID, string language)
        {
            var mobiledevice = new MobileDevice()
            {
                DeviceID = deviceID,
                Language = language
            };
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/register", mobiledevice);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// The package is posted as a raw string body. The return value is the reply's
        /// AutoReplyMsg, or null when there is no reply.
        /// </summary>
        internal async Task<string> SubmitRemoteServiceRequestAsync(string packageData)
        {
            RemoteServiceRequestDataModel response = await HttpHelperMethods.PostDataAsync<string, RemoteServiceRequestDataModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rsr", packageData);
            return HttpHelperMethods.ValidateAndThrow(response?.AutoReplyMsg);
        }

        /// <summary>
        /// V2 path, same body and reply handling as SubmitRemoteServiceRequestAsync.
        /// </summary>
        internal async Task<string> SubmitRemoteServiceRequestAsyncV2(string packageData)
        {
            RemoteServiceRequestDataModel response = await HttpHelperMethods.PostDataAsync<string, RemoteServiceRequestDataModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rsr/v2", packageData);
            return HttpHelperMethods.ValidateAndThrow(response?.AutoReplyMsg);
        }

        /// <summary>
        /// Sends the Right and Left instrument trios as cookie entries and returns only the RSRs
        /// list from the collection. A null reply or a null list reaches ValidateAndThrow as null.
        /// </summary>
        internal async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RemoteServiceRequestDataModelCollection responses = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rsr", cookie);
            return HttpHelperMethods.ValidateAndThrow(responses?.RSRs);
        }

        /// <summary>
        /// Same cookie layout as GetRemoteServiceRequestsAsync, sent to the v2 path.
        /// </summary>
        internal async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsyncV2(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RemoteServiceRequestDataModelCollection response = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rsr/v2", cookie);
            return HttpHelperMethods.ValidateAndThrow(response?.RSRs);
        }
        /// <summary>
        /// Uses GET on the same path that SubmitRemoteServiceRequestAsync posts to. The id, HIID
        /// and BTAddress entries are always added, even when null.
        /// </summary>
        internal async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string remoteServiceRequestId, string hiID, string bleAddress, bool includeRSRPackage = false, RemotePackageDataTypeRSR? payloadType = null)
        {
            Dictionary<string, string> cookie = new Dictionary<string, string>();
            cookie.Add("id", remoteServiceRequestId);
            cookie.Add("HIID", hiID);
            cookie.Add("BTAddress", bleAddress);
            // bool.ToString() yields "True" or "False" with a capital letter. Elsewhere a literal
            // such as "true" or "false" is written in lower case.
            cookie.Add("includeRSRPackage", includeRSRPackage.ToString());
            // The payload type is sent only when one is given. ToString() on the nullable enum
            // gives the member name, for example a value named Full is sent as "Full".
            if (payloadType != null)
                cookie.Add("payloadType", payloadType.ToString());
            RemoteServiceRequestMobileStatusModel response = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestMobileStatusModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rsr", cookie);
            return HttpHelperMethods.ValidateAndThrow(response);
        }
        internal async Task<bool> SubmitAdlDataAsync(string adlData)
        {
            // Posts the ADL text as a raw string body and reports success as a bool.
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/adl", adlData);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Same as SubmitAdlDataAsync with the v2 path.
        /// </summary>
        internal async Task<bool> SubmitAdlDataAsyncV2(string adlData)
        {
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/adl/v2", adlData);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        internal async Task<bool> SubmitDhrDataAsync(string dhrContentData)
        {
            // Posts the DHR content as a raw string body; a null reply or one that is not
            // IsSuccess() gives false.
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/dhr", dhrContentData);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        internal async Task<bool> SubmitMyUsageAsync(string myUsageDataPackage)
        {
            // Posts the usage package with POST; GetMyUsageDetailsAsync reads from the same path
            // with GET.
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/myusage", myUsageDataPackage);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// In a .NET custom format, 'T' and 'Z' are not specifiers and are copied as literals. HH
        /// is the 24-hour clock and no fractional seconds are written. For example 14:05:09 at
        /// offset +02:00 becomes UTC 12:05:09 and is written with "T12:05:09Z" after the date.
        /// </summary>
        const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Sends the instrument trios plus a UTC time window and an optional device ID, and returns
        /// the whole validated collection.
        /// </summary>
        internal async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, DateTimeOffset from, DateTimeOffset to, string deviceID)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelRight != null)
            {
                cookie.Add("RightHIID", hiModelRight.HIID);
                cookie.Add("RightBTAddress", hiModelRight.BTAddress);
                cookie.Add("RightFittingID", hiModelRight.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            //No need to localize as this date it has to be always in same format.
            cookie.Add("from", from.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
            // Converting through UtcDateTime makes the trailing literal Z accurate whatever the
            // offset of the values passed in. InvariantCulture keeps ':' as the separator and the
            // Gregorian calendar on any device culture.
            cookie.Add("to", to.UtcDateTime.ToString(_DateFormat, CultureInfo.InvariantCulture));
            // DeviceID is optional here and is skipped when blank. GetInitializationInfoAsync, by
            // contrast, always sends it.
            if (!string.IsNullOrWhiteSpace(deviceID))
                cookie.Add("DeviceID", deviceID);
            MyUsageCollection responses = await HttpHelperMethods.GetDataAsync<MyUsageCollection>(_Token.AccessToken, AuthenticationType.GNOS,
                "gnos/api/hi/myusage", cookie);
            return HttpHelperMethods.ValidateAndThrow(responses);
        }
        /// <summary>
        /// Fetches one usage record by id and returns only its MyUsagePackage text. A single
        /// instrument is identified by HIID and BTAddress without a fitting ID.
        /// </summary>
        internal async Task<string> GetMyUsageDetailsAsync(string id, HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
            }
            cookie.Add("id", id);
            MyUsage response = await HttpHelperMethods.GetDataAsync<MyUsage>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/myusage", cookie);
            return HttpHelperMethods.ValidateAndThrow(response != null ? response.MyUsagePackage : null);
        }

        /// <summary>
        /// Passes a null cookie dictionary, which differs from
        /// CanPerformRemoteOptimizationServiceOnGivenHIAsync with a null instrument; that method
        /// sends an empty dictionary to the same path.
        /// </summary>
        internal async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            bool isAvailable = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/ros", null);
            return HttpHelperMethods.ValidateAndThrow(isAvailable);
        }
        /// <summary>
        /// Uses the same path as IsRemoteOptimizationServiceAvailableAsync. Adding the instrument
        /// keys turns the general availability query into a per-instrument one.
        /// </summary>
        internal async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiModelData)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelData != null)
            {
                cookie.Add("HIID", hiModelData.HIID);
                cookie.Add("BTAddress", hiModelData.BTAddress);
                cookie.Add("LastFittedID", hiModelData.LastFittedID.ToString());
            }
            bool isFeatureAvailable = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/ros", cookie);
            return HttpHelperMethods.ValidateAndThrow(isFeatureAvailable);
        }
        internal async Task<bool> UpdateHIRFTIndicator(string HIID, string BTAddress, bool RFTInd, string PatientID)
        {
            // The anonymous type takes its property names from the parameter names, so renaming a
            // parameter renames the serialized field. For example RFTInd is sent under the name
            // "RFTInd".
            var model = new { HIID, BTAddress, RFTInd, PatientID };
            ServiceResponse response = await
                HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/ros", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        #region Hi Challenge
        /// <summary>
        /// Returns only the Challenge string from the reply, or null when there is no reply.
        /// </summary>
        internal async Task<string> GetHearingInstrumentsChallengeAsync()
        {
            HiChallengeModel response = await
                 HttpHelperMethods.GetDataAsync<HiChallengeModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/challenge");
            return HttpHelperMethods.ValidateAndThrow(response?.Challenge);
        }
        /// <summary>
        /// Posts the caller's answer to the challenge from GetHearingInstrumentsChallengeAsync;
        /// success requires a non-null reply that reports IsSuccess().
        /// </summary>
        internal async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse)
        {
            ServiceResponse response = await
                 HttpHelperMethods.PostDataAsync<HiChallengeModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/device/challenge/validate", challengeResponse);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        #endregion

        /// <summary>
        /// The list gets the right instrument first and then the left, skipping nulls. With both
        /// null the model is sent with an empty HearingInstruments list, not a null one.
        /// </summary>
        internal async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftID, RFTStatus status, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            var model = new RemoteFineTuningDataModel()
            {
                RFTID = rftID,
                RFTStatus = status,
                HearingInstruments = new List<HearingInstrumentDataModel>()
            };
            if (hiModelright != null)
                model.HearingInstruments.Add(hiModelright);
            if (hiModelleft != null)
                model.HearingInstruments.Add(hiModelleft);
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<RemoteFineTuningDataModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Wraps the instruments in a collection and sends it with PUT to the same path that
        /// GetLatestRemoteFineTuningDataAsync reads with GET.
        /// </summary>
        internal async Task<bool> UpdateCurrentRFTDetailsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            var model = new HearingInstrumentDataModelCollection();
            model.HearingInstruments = new List<HearingInstrumentDataModel>();
            if (hiModelright != null)
                model.HearingInstruments.Add(hiModelright);
            if (hiModelleft != null)
                model.HearingInstruments.Add(hiModelleft);
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<HearingInstrumentDataModelCollection, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rft", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// RFTID is always sent. The instrument adds only HIID and BTAddress, and the method
        /// returns the reply's Description.
        /// </summary>
        internal async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftID, HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("RFTID", rftID);
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
            }
            RemoteFineTuningDataModel response = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft", cookie);
            return HttpHelperMethods.ValidateAndThrow(response?.Description);
        }
        /// <summary>
        /// Same path as GetRemoteFineTuningDispenserMessageAsync. The extra "includeRFTPackage"
        /// entry and the per-side trios make it return PackageData instead of a description.
        /// </summary>
        internal async Task<string> GetRemoteFineTuningPackageAsync(string rftID, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("RFTID", rftID);
            cookie.Add("includeRFTPackage", "true");
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelleft != null)
            {
                cookie.Add("LeftHIID", hiModelleft.HIID);
                cookie.Add("LeftBTAddress", hiModelleft.BTAddress);
                cookie.Add("LeftFittingID", hiModelleft.LastFittedID.ToString());
            }
            RemoteFineTuningDataModel response = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft", cookie);
            return HttpHelperMethods.ValidateAndThrow(response?.PackageData);
        }
        /// <summary>
        /// Same cookie layout as the other Right/Left lookups; only the reply's RFTs list is
        /// returned.
        /// </summary>
        internal async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackagesAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RemoteFineTuningDataModelCollection response = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft/GetFirstAndLast", cookie);
            return HttpHelperMethods.ValidateAndThrow(response?.RFTs);
        }
        /// <summary>
        /// Identical cookie to GetFirstAndLastRemoteFineTuningPackagesAsync; only the path differs.
        /// </summary>
        internal async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RemoteFineTuningDataModelCollection response = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rft", cookie);
            return HttpHelperMethods.ValidateAndThrow(response?.RFTs);
        }
        /// <summary>
        /// One instrument is identified under the key "LastFittedID", not a Right/Left-prefixed
        /// "FittingID" key.
        /// </summary>
        internal async Task<DispenserModel> GetDispenserContactDetails(HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
                cookie.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            DispenserModel response = await HttpHelperMethods.GetDataAsync<DispenserModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/dispenser", cookie);
            return HttpHelperMethods.ValidateAndThrow(response);
        }
        /// <summary>
        /// Language is always sent, while DeviceID, CountryCode and StateCode are skipped when
        /// blank. Instrument fitting IDs use the "RightLastFittedID" and "LeftLastFittedID" keys,
        /// not "RightFittingID".
        /// </summary>
        internal async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode, string stateCode)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("Language", language);
            if (!string.IsNullOrWhiteSpace(deviceID))
                cookie.Add("DeviceID", deviceID);
            if (hiModelRight != null)
            {
                cookie.Add("RightHIID", hiModelRight.HIID);
                cookie.Add("RightBTAddress", hiModelRight.BTAddress);
                cookie.Add("RightLastFittedID", hiModelRight.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftLastFittedID", hiModelLeft.LastFittedID.ToString());
            }
            if (!string.IsNullOrWhiteSpace(countryCode))
                cookie.Add("CountryCode", countryCode);
            if (!string.IsNullOrWhiteSpace(stateCode))
                cookie.Add("StateCode", stateCode);
            ConsentModel consentModel = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/consent", cookie);
            return HttpHelperMethods.ValidateAndThrow(consentModel);
        }

        /// <summary>
        /// Extends GetLatestConsentAsync with each instrument's IsRFTEnabled flag, sent as "True"
        /// or "False", and with optional HCP user and store IDs.
        /// </summary>
        internal async Task<ConsentModel> GetLatestConsentAsyncV2(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode, string stateCode, string hcpUserId, string storeId)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("Language", language);
            if (!string.IsNullOrWhiteSpace(deviceID))
                cookie.Add("DeviceID", deviceID);
            if (hiModelRight != null)
            {
                cookie.Add("RightHIID", hiModelRight.HIID);
                cookie.Add("RightBTAddress", hiModelRight.BTAddress);
                cookie.Add("RightLastFittedID", hiModelRight.LastFittedID.ToString());
                cookie.Add("RightRFTEnabled", hiModelRight.IsRFTEnabled.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftLastFittedID", hiModelLeft.LastFittedID.ToString());
                cookie.Add("LeftRFTEnabled", hiModelLeft.IsRFTEnabled.ToString());
            }
            if (!string.IsNullOrWhiteSpace(countryCode))
                cookie.Add("CountryCode", countryCode);
            if (!string.IsNullOrWhiteSpace(stateCode))
                cookie.Add("StateCode", stateCode);
            if (!string.IsNullOrWhiteSpace(hcpUserId))
                cookie.Add("HCPUserID", hcpUserId);
            if (!string.IsNullOrWhiteSpace(storeId))
                cookie.Add("StoreID", storeId);
            ConsentModel consentModel = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/consent/GetLatestconsentV2", cookie);
            return HttpHelperMethods.ValidateAndThrow(consentModel);
        }

        /// <summary>
        /// Uses the same path and keys as GetPatientConsentStatusAsync, but without the
        /// includeConsent entry.
        /// </summary>
        internal async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("DeviceID", deviceID);
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
                cookie.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            ConsentModel consentModel = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", cookie);
            return HttpHelperMethods.ValidateAndThrow(consentModel);
        }

        internal async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("DeviceID", deviceID);
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
                cookie.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            // The only difference from GetPatientConsentedInfoAsync is this lower-case "false"
            // flag on the same path.
            cookie.Add("includeConsent", "false");
            ConsentModel consentModel = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", cookie);
            return HttpHelperMethods.ValidateAndThrow(consentModel);
        }
        /// <summary>
        /// Collects the non-null instruments, right first, and posts one anonymous body holding
        /// patient, location and HCP fields with a nested ConsentModel. Only a bool comes back;
        /// SubmitPatientConsentV2 returns the created PatientModel instead.
        /// </summary>
        internal async Task<bool> SubmitPatientConsent(string patientfirstName, string patientLastName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode, string hcpUserId, string storeId)
        {
            List<HearingInstrumentDataModel> hiModelList = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hiModelList.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hiModelList.Add(hiModelLeft);
            }
            var model = new
            {
                DeviceID = deviceID,
                FirstName = patientfirstName,
                LastName = patientLastName,
                HearingInstruments = hiModelList,
                Language = language,
                CountryCode = countryCode,
                StateCode = stateCode,
                HCPUserID = hcpUserId,
                StoreID = storeId,
                ConsentDetails = new ConsentModel()
                {
                    ConsentID = consentID,
                    Status = status,
                    OptionalConsents = optionalConsent
                }
            };

            ServiceResponse response = await HttpHelperMethods.PostDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Same body as SubmitPatientConsent plus the FSW patient GUID, the Noah flag and the FSW
        /// patient ID. The ID is an int, so it is always sent, as 0 when the caller has none. The
        /// validated PatientModel from the reply is returned.
        /// </summary>
        internal async Task<PatientModel> SubmitPatientConsentV2(string patientfirstName, string patientLastName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode, string hcpUserId, string storeId, string fswPatientGUID, bool isNoahPatient, int fswPatientID)
        {
            List<HearingInstrumentDataModel> hiModelList = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hiModelList.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hiModelList.Add(hiModelLeft);
            }
            var model = new
            {
                DeviceID = deviceID,
                FirstName = patientfirstName,
                LastName = patientLastName,
                HearingInstruments = hiModelList,
                Language = language,
                CountryCode = countryCode,
                StateCode = stateCode,
                HCPUserID = hcpUserId,
                StoreID = storeId,
                FSWPatientGUID = fswPatientGUID,
                IsNoahPatient = isNoahPatient,
                FSWPatientID = fswPatientID,
                ConsentDetails = new ConsentModel()
                {
                    ConsentID = consentID,
                    Status = status,
                    OptionalConsents = optionalConsent
                }
            };

            PatientModel response = await HttpHelperMethods.PostDataAsync<object, PatientModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", model);
            return HttpHelperMethods.ValidateAndThrow(response);
        }
        /// <summary>
        /// Sends only the device, the instruments and the consent ID and status as an update to the
        /// patient path.
        /// </summary>
        internal async Task<bool> UpdatePatientConsent(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            List<HearingInstrumentDataModel> hiModelList = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hiModelList.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hiModelList.Add(hiModelLeft);
            }
            var model = new
            {
                DeviceID = deviceID,
                HearingInstruments = hiModelList,
                ConsentDetails = new ConsentModel()
                {
                    ConsentID = consentID,
                    Status = status
                }
            };
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Same body as UpdatePatientConsent, sent to the V2 path.
        /// </summary>
        internal async Task<bool> UpdatePatientConsentV2(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            List<HearingInstrumentDataModel> hiModelList = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hiModelList.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hiModelList.Add(hiModelLeft);
            }
            var model = new
            {
                DeviceID = deviceID,
                HearingInstruments = hiModelList,
                ConsentDetails = new ConsentModel()
                {
                    ConsentID = consentID,
                    Status = status
                }
            };
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient/V2", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Uses the same path as UpdatePatientConsent. Status is not set in the nested
        /// ConsentModel; instead the UpdateAction string "OptionalConsents" is added, which is the
        /// only body field that separates the two requests.
        /// </summary>
        internal async Task<bool> UpdateOptionalConsents(string consentID, string optionalConsents, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            List<HearingInstrumentDataModel> hiModelList = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hiModelList.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hiModelList.Add(hiModelLeft);
            }
            var model = new
            {
                DeviceID = deviceID,
                HearingInstruments = hiModelList,
                ConsentDetails = new ConsentModel()
                {
                    ConsentID = consentID,
                    OptionalConsents = optionalConsents
                },
                UpdateAction = "OptionalConsents"
            };
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/patient", model);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Language code and firmware version are always sent, and the instruments add their
        /// Right/Left trios. Only the ReleaseNotesList is returned.
        /// </summary>
        internal async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("languageCode", languageCode);
            cookie.Add("firmwareVersion", firmwareVersion);
            if (hiModelRight != null)
            {
                cookie.Add("RightHIID", hiModelRight.HIID);
                cookie.Add("RightBTAddress", hiModelRight.BTAddress);
                cookie.Add("RightFittingID", hiModelRight.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RFUReleaseNotesDataModelCollection response = await HttpHelperMethods.GetDataAsync<RFUReleaseNotesDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rfu", cookie);
            return HttpHelperMethods.ValidateAndThrow(response != null ? response.ReleaseNotesList : null);
        }
        /// <summary>
        /// Posts the caller's status model unchanged to the same path that GetRFUHIStatusAsync
        /// reads with GET.
        /// </summary>
        internal async Task<bool> UpdateRFUHIStatusAsync(RemoteFirmwareUpdateDataModel rfuHIStatus)
        {
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<RemoteFirmwareUpdateDataModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rfu", rfuHIStatus);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Remote firmware calls number the instruments instead of naming sides: suffix _1 carries
        /// the right instrument and _2 the left. A left-only call therefore sends only _2 keys.
        /// </summary>
        internal async Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string rfuID, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("RFUID", rfuID);
            if (hiRight != null)
            {
                cookie.Add("HIID_1", hiRight.HIID);
                cookie.Add("BTAddress_1", hiRight.BTAddress);
                cookie.Add("FittingID_1", hiRight.LastFittedID.ToString());
            }
            if (hiLeft != null)
            {
                cookie.Add("HIID_2", hiLeft.HIID);
                cookie.Add("BTAddress_2", hiLeft.BTAddress);
                cookie.Add("FittingID_2", hiLeft.LastFittedID.ToString());
            }
            RemoteFirmwareUpdateDataModel rfuData = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rfu/package", cookie);
            return HttpHelperMethods.ValidateAndThrow(rfuData);
        }
        /// <summary>
        /// DeviceID is added even when null. The instruments use the same _1/_2 numbering as
        /// DownloadRFUAsync, and only the RFUs list is returned.
        /// </summary>
        internal async Task<List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI, string DeviceID)
        {
            var cookie = new Dictionary<string, string>();
            cookie.Add("DeviceID", DeviceID);
            if (rightHI != null)
            {
                cookie.Add("HIID_1", rightHI.HIID);
                cookie.Add("BTAddress_1", rightHI.BTAddress);
                cookie.Add("FittingID_1", rightHI.LastFittedID.ToString());
            }
            if (leftHI != null)
            {
                cookie.Add("HIID_2", leftHI.HIID);
                cookie.Add("BTAddress_2", leftHI.BTAddress);
                cookie.Add("FittingID_2", leftHI.LastFittedID.ToString());
            }
            RemoteFirmwareUpdateDataModelCollection response = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModelCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/rfu", cookie);
            return HttpHelperMethods.ValidateAndThrow(response != null ? response.RFUs : null);
        }
        /// <summary>
        /// GET with no cookie dictionary; the helper overload without that argument is used.
        /// </summary>
        internal async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            bool isAvailable = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rfu/feature");
            return HttpHelperMethods.ValidateAndThrow(isAvailable);
        }
        /// <summary>
        /// Same path as IsRemoteFirmwareUpdateServiceAvailableAsync. Only HIID and BTAddress are
        /// sent here, and a null instrument gives an empty dictionary instead of none.
        /// </summary>
        internal async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            var cookie = new Dictionary<string, string>();
            if (hiData != null)
            {
                cookie.Add("HIID", hiData.HIID);
                cookie.Add("BTAddress", hiData.BTAddress);
            }
            bool isFeatureAvailable = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rfu/feature", cookie);
            return HttpHelperMethods.ValidateAndThrow(isFeatureAvailable);
        }
        /// <summary>
        /// The generic request type is object, so the body is typed from the static type object
        /// while the CochlearPairingInfoModel instance is what gets passed.
        /// </summary>
        internal async Task<bool> UpdateCochlearPairingInformation(CochlearPairingInfoModel pairingInformation)
        {
            ServiceResponse response = await
                HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/cochlearpairing", pairingInformation);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Reads the ratings for the instrument pair using the standard Right/Left cookie trios.
        /// </summary>
        internal async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModelright != null)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            RemoteFineTuningRatingsModel response = await HttpHelperMethods.GetDataAsync<RemoteFineTuningRatingsModel>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft/ratings", cookie);
            return HttpHelperMethods.ValidateAndThrow(response);
        }
        internal async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, RemoteFineTuningRatingsModel updateModel)
        {
            // Any HearingInstruments list already set on updateModel is replaced. The instruments
            // sent are always the two arguments, right then left, with nulls skipped; updateModel
            // must not be null.
            updateModel.HearingInstruments = new List<HearingInstrumentDataModel>();
            if (hiModelright != null)
                updateModel.HearingInstruments.Add(hiModelright);
            if (hiModelLeft != null)
                updateModel.HearingInstruments.Add(hiModelLeft);
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<RemoteFineTuningRatingsModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/rft/ratings", updateModel);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        /// <summary>
        /// Sent with Basic authentication and a null token, so it works without a logged-in
        /// session. Only the License string from the reply is returned.
        /// </summary>
        internal async Task<string> GetClientLicenseAsync(AppLicenseRequestModel licenseRequest)
        {
            ClientLicense response = await HttpHelperMethods.PostDataAsync<AppLicenseRequestModel, ClientLicense>(null, AuthenticationType.Basic, "gnos/api/license", licenseRequest);
            return HttpHelperMethods.ValidateAndThrow(response?.License);
        }

        /// <summary>
        /// Wraps the expired license in a ClientLicense marked as a renewal for the MobileApp
        /// client and sends it with PUT to the path GetClientLicenseAsync posts to, again without a
        /// session token.
        /// </summary>
        internal async Task<string> RenewClientLicenseAsync(string expiredLicense)
        {
            ClientLicense licenseRequest = new ClientLicense();
            licenseRequest.License = expiredLicense;
            licenseRequest.IsRenewal = true;
            licenseRequest.ClientID = ClientID.MobileApp;
            ClientLicense response = await HttpHelperMethods.PutDataAsync<ClientLicense, ClientLicense>(null, AuthenticationType.Basic, "gnos/api/license", licenseRequest);
            return HttpHelperMethods.ValidateAndThrow(response != null ? response.License : null);
        }

        /// <summary>
        /// One instrument is identified with HIID, BTAddress and LastFittedID; a null instrument
        /// sends an empty dictionary.
        /// </summary>
        internal async Task<bool> IsTelekeyEnabledAsync(HearingInstrumentDataModel hiModel)
        {
            var cookie = new Dictionary<string, string>();
            if (hiModel != null)
            {
                cookie.Add("HIID", hiModel.HIID);
                cookie.Add("BTAddress", hiModel.BTAddress);
                cookie.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            bool isTelekeyEnabled = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/telekey", cookie);
            return HttpHelperMethods.ValidateAndThrow(isTelekeyEnabled);
        }

        /// <summary>
        /// Uses DELETE with the instruments as cookie entries, numbered _1 for right and _2 for
        /// left, without fitting IDs.
        /// </summary>
        internal async Task<bool> HIFactoryResetAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            var cookie = new Dictionary<string, string>();
            if (rightHI != null)
            {
                cookie.Add("HIID_1", rightHI.HIID);
                cookie.Add("BTAddress_1", rightHI.BTAddress);
            }
            if (leftHI != null)
            {
                cookie.Add("HIID_2", leftHI.HIID);
                cookie.Add("BTAddress_2", leftHI.BTAddress);
            }
            ServiceResponse response = await HttpHelperMethods.DeleteDataAsync<ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/reset", cookie);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Finds the first right-side and the first left-side instrument in the model's list by
        /// EarSide. Further entries for the same side, and entries of any other side, are ignored.
        /// </summary>
        internal async Task<HIMessageCollection> GetHIMessagesAsync(HIMessageModel hiMsgModel)
        {
            var cookie = new Dictionary<string, string>();
            // hiMsgModel is dereferenced here before the null-conditional lookups below, so it
            // must be non-null; those operators only cover a missing HearingInstruments list.
            cookie.Add("DeviceID", hiMsgModel.DeviceID);
            // The `is { } hiModelright` pattern matches and binds only a non-null result, so a
            // missing side adds no keys.
            if (hiMsgModel?.HearingInstruments?.FirstOrDefault(a => a.EarSide == Common.EarSide.Right) is { } hiModelright)
            {
                cookie.Add("RightHIID", hiModelright.HIID);
                cookie.Add("RightBTAddress", hiModelright.BTAddress);
                cookie.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiMsgModel?.HearingInstruments?.FirstOrDefault(a => a.EarSide == Common.EarSide.Left) is { } hiModelLeft)
            {
                cookie.Add("LeftHIID", hiModelLeft.HIID);
                cookie.Add("LeftBTAddress", hiModelLeft.BTAddress);
                cookie.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            // The message type enum is sent by its ToString() name.
            cookie.Add("MessageType", hiMsgModel.MessageType.ToString());
            HIMessageCollection response = await HttpHelperMethods.GetDataAsync<HIMessageCollection>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/message", cookie);
            return HttpHelperMethods.ValidateAndThrow(response);
        }

        /// <summary>
        /// Sends the caller's status model with PUT to the path GetHIMessagesAsync reads with GET.
        /// </summary>
        internal async Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMsgStatusUpdateModel)
        {
            ServiceResponse response = await HttpHelperMethods.PutDataAsync<HIMessageStatusUpdateModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/hi/message", hiMsgStatusUpdateModel);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Posts the self-fitting package as a raw string body and reports success as a bool.
        /// </summary>
        internal async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
        {
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.GNOS, "gnos/api/self/fitting", packageContent);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }
        #region IDisposable Support

        /// <summary>
        /// Records that Dispose ran; a later call finds it true and skips the block.
        /// </summary>
        bool disposedValue = false;


        /// <summary>
        /// A Handler to listen on any changes to Token, The recipient of the Action must Delegate the call is the thread where the message in invoked to the accurate threqad.
        /// </summary>
        public static Action<Token> TokenChanged { get; set; }

        /// <summary>
        /// Only sets the flag. The static token, the TokenChanged handler and the helper's state
        /// are left as they are, so disposing one instance does not end the shared session.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #endregion

        public void Dispose()
        {
            // Calls the virtual overload with true; no finalizer calls it with false.
            Dispose(true);
        }
    }
}
