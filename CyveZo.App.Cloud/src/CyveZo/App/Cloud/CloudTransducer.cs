/*
 * Uploads a hearing instrument's receiver data to the cloud. SaveTransducerDetailsAsync packs the
 * current receiver data and the receiver status into one RemoteContentPackage, tagging both with
 * the instrument's ID, BLE address and last fitting session. It then sends the serialized package
 * through the cloud agent. The whole body runs inside the inherited InvokeCloudCall wrapper, and
 * DefaultChecks names the ROS consent check for this class's calls.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;

namespace CyveZo.App.Cloud
{
    internal class CloudTransducer : CloudBase, ICloudTransducer
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudTransducer>();

        /// <summary>
        /// Overrides the base default so that calls from this class carry the ROSConsent check
        /// rather than whatever CloudBase uses by default.
        /// </summary>
        internal override CloudCallChecks DefaultChecks
        {
            get
            {
                return CloudCallChecks.ROSConsent;
            }
        }

        internal CloudTransducer(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor,
                               ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
        {
           
        }



        public Task<bool> SaveTransducerDetailsAsync(ReceiverParseResult receiverParseResult, HearingInstrumentDataModel model)
        {
            // Validation and packing happen inside the lambda, so the ArgumentNullException below
            // is raised within InvokeCloudCall and not before it is entered.
            return InvokeCloudCall(async () =>
            {
                if (receiverParseResult == null || model == null)
                {
                    // Both arguments are dereferenced for every field below. The nested
                    // CurrentReceiverData and FittedReceiverData are not checked, and a null there
                    // fails at the property access instead.
                    throw new ArgumentNullException();
                }

                var remoteContentPackage = new RemoteContentPackage();

                remoteContentPackage.AddRemoteContentData(new RemoteContentPackageData()
                {
                    Description = @"App RIE Current Receiver Data",
                    PayLoadContent = JsonConvert.SerializeObject(receiverParseResult.CurrentReceiverData),
                    HearingInstrumentID = model.HIID,
                    BleAddress = model.BTAddress,
                    FittingSessionID = model.LastFittedID,
                    ReceiverType = receiverParseResult.CurrentReceiverData.ReceiverType,
                    ReceiverSerialNumber = receiverParseResult.CurrentReceiverData.SerialNumber.ToString(),
                    RemoteContentType = RemotePackageDataTypeContent.AppRIECurrentReceiverData
                });

                // The status entry serializes Status as its payload, but it takes its receiver
                // type and serial number from FittedReceiverData rather than CurrentReceiverData.
                // The two entries can therefore carry different receiver identities.
                remoteContentPackage.AddRemoteContentData(new RemoteContentPackageData()
                {
                    Description = @"App RIE Status Data",
                    PayLoadContent = JsonConvert.SerializeObject(receiverParseResult.Status),
                    HearingInstrumentID = model.HIID,
                    BleAddress = model.BTAddress,
                    FittingSessionID = model.LastFittedID,
                    ReceiverType = receiverParseResult.FittedReceiverData.ReceiverType,
                    ReceiverSerialNumber = receiverParseResult.FittedReceiverData.SerialNumber.ToString(),
                    RemoteContentType = RemotePackageDataTypeContent.AppRIEStatusData
                });       
               
                // The first await obtains the cloud agent and the second awaits the upload. The
                // boolean the agent returns becomes this method's result.
                return await (await this.GetCloudAgent()).SaveTransducerDetailsAsync(remoteContentPackage.SerializeData());
            
            });
        }


    }
}
