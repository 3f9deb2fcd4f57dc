/*
 * Sends a hearing instrument's receiver details to the cloud. SaveTransducerDetailsAsync builds a
 * RemoteContentPackage with two entries: the current receiver data and the receiver status. Both
 * are tagged with the instrument's ID, BLE address and last fitting session ID. The package is
 * serialized and handed to the cloud agent, and the agent's boolean result is returned through
 * InvokeCloudCall.
 */
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.HardwareExtensions;

namespace Cloud
{
    /// <summary>
    /// Cloud implementation of transducer (receiver) details
    /// </summary>
    internal class CloudTransducer : CloudBase, ICloudTransducer
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudTransducer>();

        internal override CloudCallChecks DefaultChecks { get { return CloudCallChecks.ROSConsent; } }

        internal CloudTransducer(CloudManager manager)
            : base(manager)
        {

        }

        public Task<bool> SaveTransducerDetailsAsync(ReceiverParseResult receiverParseResult, HearingInstrumentDataModel model)
        {
            return this.InvokeCloudCall(
                async () =>
                {
                    // Checked inside the wrapped call; the parameterless ArgumentNullException
                    // names neither argument, so the message doesn't say which one was null.
                    if (receiverParseResult == null || model == null)
                    {
                        throw new System.ArgumentNullException();
                    }

                    RemoteContentPackage remoteContentPackage = new RemoteContentPackage();

                    // The first entry takes its receiver type and serial number from
                    // CurrentReceiverData and carries that same data as its JSON payload.
                    remoteContentPackage.AddRemoteContentData(new RemoteContentPackageData()
                    {
                        Description = "App RIE Current Receiver Data",
                        PayLoadContent = JsonConvert.SerializeObject(receiverParseResult.CurrentReceiverData),
                        HearingInstrumentID = model.HIID,
                        BleAddress = model.BTAddress,
                        FittingSessionID = model.LastFittedID,
                        ReceiverType = receiverParseResult.CurrentReceiverData.ReceiverType,
                        ReceiverSerialNumber = receiverParseResult.CurrentReceiverData.SerialNumber.ToString(),
                        RemoteContentType = RemotePackageDataTypeContent.AppRieCurrentReceiver

                    });

                    // The status entry takes its type and serial number from FittedReceiverData,
                    // so when the fitted receiver differs from the current one the two entries
                    // carry different receiver identities.
                    remoteContentPackage.AddRemoteContentData(new RemoteContentPackageData()
                    {
                        Description = "App RIE Status Data",
                        PayLoadContent = JsonConvert.SerializeObject(receiverParseResult.Status),
                        HearingInstrumentID = model.HIID,
                        BleAddress = model.BTAddress,
                        FittingSessionID = model.LastFittedID,
                        ReceiverType = receiverParseResult.FittedReceiverData.ReceiverType,
                        ReceiverSerialNumber = receiverParseResult.FittedReceiverData.SerialNumber.ToString(),
                        RemoteContentType = RemotePackageDataTypeContent.AppRieStatus

                    });

                    var cloudAgent = await this.GetCloudAgent();

                    // The whole package goes to the agent as one serialized string, and the
                    // agent's boolean is returned unchanged.
                    return await cloudAgent.SaveTransducerDetailsAsync(remoteContentPackage.SerializeData());
                });
        }
    }
}
