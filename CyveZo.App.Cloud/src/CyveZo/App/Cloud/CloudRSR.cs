/*
 * Builds remote service request packages from the connected hearing instruments, submits them to
 * the cloud, and reads back request status and details. Each public method runs its work as a
 * delegate passed to InvokeCloudCall, gets a cloud agent inside it, and maps the agent's response
 * into an Info object. DefaultChecks declares registration and ROS consent as this class's checks.
 * SendRSRAsync checks its input, the connection state and service availability before it reads any
 * instrument data, so a failed check stops it before instruments are queried or anything is
 * submitted.
 */
namespace CyveZo.App.Cloud
{
    using Common;
    using Common.Logging;
    using Extensions;
    using Model;
    using Model.Configuration;
    using Persistence;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.CloudAgentMobile.Models;
    using CyveZo.XPlatform.CloudCommonData;
    using CyveZo.XPlatform.CloudCommonData.Models;
    using CyveZo.XPlatform.CommonDataFormatAPI;
    using CyveZo.XPlatform.CommonDataFormatAPI.Models;
    using CyveZo.XPlatform.CommonDataFormatAPI.v22;
    using CyveZo.XPlatform.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    
    internal class CloudRSR : CloudBase, ICloudRSR
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRSR>();

        #region Constructor
        internal CloudRSR(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, Common.ErrorHandling.LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter, null)
        { }
        #endregion

        #region Abstract
        /// <summary>
        /// Both flags are combined, so the checks cover registration and ROS consent together.
        /// </summary>
        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.Registered | CloudCallChecks.ROSConsent; }
        }
        #endregion

        #region IRSR
        /// <summary>
        /// Sends the RSR Questionnaire.
        /// </summary>
        /// <param name="questionnaire">The questionnaire.</param>
        /// <returns>A <see cref="RSRResponseInfo"/></returns>
        public Task<RSRResponseInfo> SendRSRAsync(RSRQuestionnaireInfo questionnaire, Earside side, string title, string message)
        {
            return InvokeCloudCall(async () =>
                {
                    // The null check is inside the delegate, so it runs only when InvokeCloudCall
                    // executes the delegate, not at the moment SendRSRAsync is called.
                    if (questionnaire == null)
                    {
                        throw new ArgumentNullException("questionnaire");
                    }

                    // The hearing model comes from Singleton here, and the same instance is used
                    // later to pick each entry's fitting mode from its Left or Right side.
                    var hm = await Singleton.Get<IHearingModel>();
                    // Later steps read gain and feature data from each instrument and query both
                    // sides for fitting mode, so the package is built only when the hearing system
                    // reports itself fully connected.
                    if (!hm.CurrentHearingSystem.HearingSystemFullyConnected())
                    {
                        throw new NoDevicesConnectedException();
                    }

                    // Service availability is asked through the cloud register before any
                    // instrument data is read, so an unavailable service fails fast with
                    // ROSUnavailableException.
                    if (!await GetCloudRegister().IsRemoteOptimizationServiceAvailableAsync())
                    {
                        throw new ROSUnavailableException();
                    }

                    #region Form the package
                    CyveZo.XPlatform.CommonDataFormatAPI.RemoteServicePackage pkg = new RemoteServicePackage();
                    // The flag makes the questionnaire and the optional message go in once,
                    // attached to whichever instrument comes first in HearingInstrumentInfos. With
                    // two instruments and a non-blank message the package holds four entries: two
                    // current settings, one questionnaire and one message.
                    bool isQuestionnaireAdded = false;
                    foreach (var hiInfo in GetCurrentRegistrationInfo().HearingInstrumentInfos)
                    {
                        // Form current settings
                        var hi = hiInfo.ToHIDataModel();
                        var algoPackage = hiInfo.ToAlgoPackage();
                        var hiSettings = new AppHISettingModel(hi.EarSide, algoPackage);
                        // Gain data is read from the instrument asynchronously, while standard
                        // features are read synchronously; both are then added to the setting
                        // model together.
                        var gainSettings = await hiInfo.Instrument.GetAllGainDataArrayAsync();
                        var featureSettings = hiInfo.Instrument.GetAllStdFeaturesArray();
                        // Trace output shows each value as two uppercase hex digits joined by
                        // dashes, so the values 10 and 255 log as "0A-FF".
                        Logger.Trace("Send RSR gain data: {0}", string.Join("-", gainSettings.Select(x => x.ToString("X2"))));
                        Logger.Trace("Send RSR std features: {0}", string.Join("-", featureSettings.Select(x => x.ToString("X2"))));
                        hiSettings.AddData(gainSettings, featureSettings);

                        // Current settings
                        RemoteServiceRequestPackageData currentSettings = CloudHelper.CreateRemoteServiceRequestPackageData(hi, _manager.MobileDeviceId, RemotePackageDataTypeRSR.CurrentSettings, Serializer.Serialize(hiSettings));
                        // The fitting mode comes from the side that matches this instrument's ear
                        // side; any side other than Left uses the Right device.
                        currentSettings.DeviceFittingMode = hiInfo.EarSide == Earside.Left? hm.CurrentHearingSystem.Left.GetDeviceFittingMode() : hm.CurrentHearingSystem.Right.GetDeviceFittingMode();
                        pkg.AddRemoteServiceRequest(currentSettings);

                        if (!isQuestionnaireAdded)
                        {
                            // Questionnaire
                            var questionnaireSettings = CloudHelper.CreateRemoteServiceRequestPackageData(hi, _manager.MobileDeviceId, RemotePackageDataTypeRSR.Questionnaire, Newtonsoft.Json.JsonConvert.SerializeObject(questionnaire));
                            questionnaireSettings.DeviceFittingMode = hiInfo.EarSide == Earside.Left ? hm.CurrentHearingSystem.Left.GetDeviceFittingMode() : hm.CurrentHearingSystem.Right.GetDeviceFittingMode();
                            pkg.AddRemoteServiceRequest(questionnaireSettings);

                            // Dispenser Message
                            if (!String.IsNullOrWhiteSpace(message))
                            {
                                // The dispenser message is added only when it has visible text;
                                // null, empty or whitespace-only messages produce no entry.
                                var messageSettings = CloudHelper.CreateRemoteServiceRequestPackageData(hi, _manager.MobileDeviceId, RemotePackageDataTypeRSR.DispenserMessage, message);
                                messageSettings.DeviceFittingMode = hiInfo.EarSide == Earside.Left ? hm.CurrentHearingSystem.Left.GetDeviceFittingMode() : hm.CurrentHearingSystem.Right.GetDeviceFittingMode();
                                pkg.AddRemoteServiceRequest(messageSettings);
                            }

                            isQuestionnaireAdded = true;
                        }
                    }

                    // The title is set after every entry is added and before serialization, so it
                    // is part of the string that is submitted.
                    pkg.PackageDescription = title;
                    string pkgString = pkg.SerializeData();

                    #endregion

                    var agent = await GetCloudAgent();
                    var response = await agent.SubmitRemoteServiceRequestAsync(pkgString);
                    // Any non-blank reply counts as sent and is returned as the auto-reply text; a
                    // null or blank reply gives a Failed status with a fixed message instead of an
                    // exception.
                    return !String.IsNullOrWhiteSpace(response) ? 
                            new RSRResponseInfo() { Status = RSRStatus.Sent, AutoReplyMessage = response } : 
                            new RSRResponseInfo() { Status = RSRStatus.Failed, AutoReplyMessage = "No valid response received from cloud" };
                });
        }

        /// <summary>
        /// Gets the RSR detail.
        /// </summary>
        /// <param name="rsrId">The id.</param>
        /// <returns>The Rsr details.</returns>
        /// <exception cref="ArgumentException">error Cloud error.</exception>
        /// <exception cref="InvalidOperationException">Device info is null.</exception>
        /// <exception cref="RegistrationNotFoundException">There was a problem with the registration.</exception>
        /// <exception cref="NoDevicesConnectedException">No devices connected</exception>
        /// <exception cref="CloudAgentCommunicationException">Communication error.</exception>
        /// <exception cref="CloudCheckException">Secure connection required.</exception>
        /// <exception cref="CloudCheckException">Signed in required.</exception>
        /// <exception cref="CloudCheckException">Device name is null</exception>
        /// <exception cref="CloudCheckException">Internet is required.</exception>
        public Task<RSRDetailsInfo> GetRSRDetailsAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage)
        {
            return InvokeCloudCall(async () =>
            {
                var agent = await GetCloudAgent();

                // Fetch the RSR data
                var response = await agent.GetRemoteServiceRequestCurrentStatusAsync(rsrId, hiid, btAddress, includeRsrPackage);

                // Extract to cf RSRDetailsInfo
                var rsr = new RSRDetailsInfo()
                {
                    DispenserMsg = response.DispenserMsg,
                    ID = response.RSRID,
                    PackageData = response.RSRPackage,
                    Status = response.RSRStatus.ToRSRStatus(),
                    Date = response.GetCreationTime()
                };
                // Questionnaire keeps its default unless the response yields one, so a missing
                // questionnaire never overwrites it with null.
                var questionnaire = response.GetQuestionnaire();
                if (questionnaire != null)
                {
                    rsr.Questionnaire = questionnaire;
                }
                return rsr;
            });
        }

        /// <summary>
        /// Gets the RSR status list.
        /// </summary>
        /// <returns>The status list.</returns>
        public Task<List<RSRResponseInfo>> GetRSRStatusListAsync()
        {
            return InvokeCloudCall(async () =>
            {
                var agent = await GetCloudAgent();
                // Null-conditional access gives a null data model for a missing registration or a
                // missing side instead of throwing here.
                var hiDataModelRight = GetCurrentRegistrationInfo()?.HIRightInfo?.ToHIDataModel();
                var hiDataModelLeft = GetCurrentRegistrationInfo()?.HILeftInfo?.ToHIDataModel();

                var result = await agent.GetRemoteServiceRequestsAsync(hiDataModelRight, hiDataModelLeft);
                // A null result from the agent becomes an empty list, so callers always get a
                // list.
                return result != null ? result.Select(x => x.ToRSRResponseInfo()).ToList() : new List<RSRResponseInfo>();
            });
        }
        #endregion
    }
}
