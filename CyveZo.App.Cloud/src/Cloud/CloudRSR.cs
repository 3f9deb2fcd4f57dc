/*
 * Builds and submits remote service requests and reads them back from the cloud agent, with each
 * public method running its work inside InvokeCloudCall. SendRSRAsync first checks the
 * questionnaire, a fully connected hearing system and remote optimization service availability,
 * then reads gain and standard feature data from every registered instrument into one
 * RemoteServicePackage. The questionnaire and optional message are attached only once, under the
 * first instrument in the loop. The package is serialized and submitted, and the reply text
 * decides Sent or Failed. The other two methods map a single request's details, or all requests
 * for the right and left instruments, into app models.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Common.Logging;
using Newtonsoft.Json;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.Helpers;
using Cloud.Extensions;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    internal class CloudRSR : CloudBase, ICloudRSR
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudRSR>();

        internal override CloudCallChecks DefaultChecks { get { return CloudCallChecks.Registered | CloudCallChecks.ROSConsent; } }

        internal CloudRSR(CloudManager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Send remote service request for both HIs.
        /// Even if one side has the app registered or is paired 
        /// </summary>
        /// <param name="questionnaire">RSR questionnaire</param>
        /// <param name="side">Ear side</param>
        /// <param name="title">Package description</param>
        /// <param name="message">Optional message</param>
        /// <returns>RSRResponseInfo</returns>
        public Task<RSRResponseInfo> SendRSRAsync(RSRQuestionnaireInfo questionnaire, Earside side, string title, string message)
        {
            return this.InvokeCloudCall(async () =>
            {
                // The check sits inside the wrapped call, so the exception is raised from within
                // InvokeCloudCall rather than before it starts.
                if (questionnaire == null)
                {
                    throw new ArgumentNullException(nameof(questionnaire));
                }

                // The hearing system must be fully connected before any instrument data is read
                // below; otherwise NoDevicesConnectedException ends the request.
                var registry = await Common.Singleton.Get<Model.IHearingModel>();
                if (!registry.CurrentHearingSystem.HearingSystemFullyConnected())
                {
                    throw new NoDevicesConnectedException();

                }

                // Availability is asked of the manager's register component on each send, not
                // cached here.
                if (!await _manager._cloudRegister.IsRemoteOptimizationServiceAvailableAsync())
                {
                    throw new ROSUnavailableException();
                }
                RemoteServicePackage pkg = new RemoteServicePackage();
                // Makes sure the questionnaire entries go in only once. With right and left
                // instruments, both get a ConfigurationCompressed entry, but only the one
                // enumerated first also gets RsrAnswersXml and, if present, RsrXmlWrapper.
                bool isQuestionnaireAdded = false;

                #region Get HI info (gain) from HIs

                // HI gain
                foreach (var hiInfo in this.CurrentRegistrationInfo.HearingInstrumentInfos)
                {
                    var hi = hiInfo.ToHIDataModel();

                    AlgoPackage algoPackage = hiInfo.ToAlgoPackage();

                    AppHISettingModel hiSettings = new AppHISettingModel(hi.EarSide, algoPackage);
                    // Gain data is fetched asynchronously from the instrument, while the standard
                    // features are read synchronously.
                    byte[] gainData = await hiInfo.Instrument.GetAllGainDataArrayAsync();
                    byte[] stdFeatures = hiInfo.Instrument.GetAllStdFeaturesArray();
                    // Bytes are logged as hyphen-joined two-digit hex, so { 0x0A, 0xFF } traces as
                    // "0A-FF".
                    logger.Trace("Send RSR gain data: {0}", string.Join("-", gainData.Select(x => x.ToString("X2"))));
                    logger.Trace("Send RSR std features: {0}", string.Join("-", stdFeatures.Select(x => x.ToString("X2"))));
                    hiSettings.AddData(gainData, stdFeatures);

                    // Each instrument contributes its own entry holding the serialized settings
                    // with its gain and feature arrays.
                    pkg.AddRemoteServiceRequest(
                        CloudHelper.CreateRemoteServiceRequestPackageData(
                            hi,
                            this._manager.MobileDeviceId,
                            RemotePackageDataTypeRSR.ConfigurationCompressed,
                            Serializer.Serialize(hiSettings)));

                    // Quick fix for HCI to be able to send the same RSR for both devices even if the questionnaire answers belong to the left device.
                    // Ideally the value for EarSide should be send with each input item since different variables in RSR might be relevant on each side.
                    if (!isQuestionnaireAdded)
                    {
                        // The whole questionnaire object is serialized with JsonConvert and tagged
                        // with the first instrument's data model.
                        pkg.AddRemoteServiceRequest(
                            CloudHelper.CreateRemoteServiceRequestPackageData(
                                hi,
                                this._manager.MobileDeviceId,
                                RemotePackageDataTypeRSR.RsrAnswersXml,
                                JsonConvert.SerializeObject(questionnaire)));
                        // A null, empty or whitespace-only message adds no entry.
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            pkg.AddRemoteServiceRequest(
                                CloudHelper.CreateRemoteServiceRequestPackageData(
                                    hi,
                                    this._manager.MobileDeviceId,
                                    RemotePackageDataTypeRSR.RsrXmlWrapper,
                                    message));
                        }
                        isQuestionnaireAdded = true;
                    }
                }
                #endregion

                // The title has to be set before SerializeData so it is part of the submitted
                // string.
                pkg.PackageDescription = title;
                string pkgString = pkg.SerializeData();
                var cloudAgent = await this.GetCloudAgent();
                string response = await cloudAgent.SubmitRemoteServiceRequestAsync(pkgString);

                // Any non-blank response counts as Sent and its text becomes the auto-reply; null,
                // empty or whitespace gives Failed with a fixed message.
                return !string.IsNullOrWhiteSpace(response)
                    ? new RSRResponseInfo { Status = RSRStatus.Sent, AutoReplyMessage = response }
                    : new RSRResponseInfo { Status = RSRStatus.Failed, AutoReplyMessage = "No valid response received from cloud" };
            });
        }

        /// <summary>
        /// Retrives current status of remote service request from cloud agent
        /// </summary>
        /// <returns>Current status of RSR</returns>
        public Task<RSRDetailsInfo> GetRSRDetailsAsync(string rsrId, string hiid, string btAddress, bool includeRsrPackage)
        {
            return this.InvokeCloudCall(async () =>
            {
                var cloudAgent = await this.GetCloudAgent();
                // includeRsrPackage is passed through unchanged; the returned RSRPackage ends up
                // in PackageData.
                var rsr = await cloudAgent.GetRemoteServiceRequestCurrentStatusAsync(rsrId, hiid, btAddress, includeRsrPackage);
                RSRDetailsInfo details = new RSRDetailsInfo
                {
                    DispenserMsg = rsr.DispenserMsg,
                    ID = rsr.RSRID,
                    PackageData = rsr.RSRPackage,
                    Status = rsr.RSRStatus.ToRSRStatus(),
                    Date = rsr.GetCreationTime(),
                };
                // The questionnaire is assigned only when one is extracted, so a record without
                // one leaves the property at its default.
                RSRQuestionnaireInfo qst = rsr.GetQuestionnaire();
                if (qst != null)
                {
                    details.Questionnaire = qst;
                }

                return details;
            });
        }

        /// <summary>
        /// Retrive a list of RSR status for a both HIs
        /// Even if one side has the app registered or is paired 
        /// </summary>
        /// <returns>List of RSR status</returns>
        public Task<List<RSRResponseInfo>> GetRSRStatusListAsync()
        {
            return this.InvokeCloudCall(
                async () =>
                {
                    ICloudAgent cloudAgent = await this.GetCloudAgent();
                    // A missing side or registration info passes null for that instrument through
                    // the null-conditional chain.
                    var rsrListFromCloud = await cloudAgent.GetRemoteServiceRequestsAsync(
                        this.CurrentRegistrationInfo?.HIRightInfo?.ToHIDataModel(),
                        this.CurrentRegistrationInfo?.HILeftInfo?.ToHIDataModel());
                    // A null list from the agent becomes an empty list, so this lambda never
                    // returns null.
                    return rsrListFromCloud != null
                        ? rsrListFromCloud
                            .Select(x => x.ToRSRResponseInfo())
                            .ToList()
                        : new List<RSRResponseInfo>();
                });
        }
    }

}
