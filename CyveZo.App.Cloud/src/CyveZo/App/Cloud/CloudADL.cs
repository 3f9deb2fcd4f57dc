/*
 * Sends ADL data read from hearing instruments to the cloud. SendADLInfoAsync runs inside the base
 * class's InvokeCloudCall and pairs each instrument with the ADL entry at the same index. Each
 * non-empty entry becomes a serialized package item tagged with the instrument's side, its fitted
 * program data and the mobile device id. All items go into one RemoteContentPackage, which is
 * serialized and submitted through the cloud agent in a single call, or not sent at all when every
 * entry was empty.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.App.Cloud
{
    internal class CloudADL : CloudBase, ICloudADL
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudADL>();

        internal CloudADL(
            ICloudManager manager,
            IPersistenceManager persistenceManager,
            IHearingModel hearingModel,
            INetworkMonitor networkMonitor,
            ConfigurationManager configurationManager,
            LogManager logManager,
            IFileSystemAdapter fileSystemAdapter)
            : base(
                manager,
                persistenceManager,
                hearingModel,
                networkMonitor,
                configurationManager,
                logManager,
                fileSystemAdapter)
        {
        }

        /// <summary>
        /// The default checks for calls in this class combine the Registered and RFUConsent flags.
        /// </summary>
        internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.RFUConsent;

        public Task SendADLInfoAsync(IHearingInstrument[] hiArray, ADLInfo[] adlInfoArray)
        {
            return InvokeCloudCall(async () =>
            {
                // This runs before the argument checks, so its failure surfaces even when an
                // argument is null.
                VerifyCanLogData();

                if (adlInfoArray == null) throw new ArgumentNullException(nameof(adlInfoArray));
                if (hiArray == null) throw new ArgumentNullException(nameof(hiArray));

                var agent = await GetCloudAgent();

                // The loop is bounded by hiArray, so adlInfoArray needs at least as many entries.
                // Example: with two instruments and ADL data only on the second, the package holds
                // one item.
                var numADLInfo = hiArray.Length;
                var adlDataCollection = new RemoteContentPackage();

                for (int i = 0; i < numADLInfo; i++)
                {
                    var adlData = adlInfoArray[i].ADLData;
                    // Null or zero-length ADL data skips the instrument instead of adding an empty
                    // item.
                    if (adlData == null || adlData.Length < 1)
                        continue;

                    var hi = hiArray[i];
                    var hiDataModel = hi.ToHIDataModel();

                    // The raw bytes are Base64-encoded so the model can be serialized as text.
                    var adlDataModel = new ADLPackageDataModel()
                    {
                        Side = hi.Side.ToCloudEarSide().ToXEarSide(),
                        FittedPrograms = (uint)hi.NbOfFittedManualPrograms,
                        ProgramEnvironmentIds = hi.GetNativeEnvironmentIdsArray(),
                        ADLRawData = Convert.ToBase64String(adlData)
                    };

                    var remoteContentPackageData = CloudHelper.CreateRemoteContentPackageData(
                        hiDataModel,
                        _manager.MobileDeviceId,
                        RemotePackageDataTypeContent.ADL,
                        Serializer.Serialize(adlDataModel));
                    remoteContentPackageData.DeviceFittingMode = hi.GetDeviceFittingMode();

                    adlDataCollection.AddRemoteContentData(remoteContentPackageData);
                }

                // When no item was added, the task completes without calling the agent.
                if (adlDataCollection.PackageContents == null || adlDataCollection.PackageContents.Count <= 0) return;
                
                var completeAdlData = adlDataCollection.SerializeData();
                // The trace contains the entire serialized package.
                Logger.Trace("SubmitAdlDataAsync: adlData = '{0}'", completeAdlData);
                await agent.SubmitAdlDataAsync(completeAdlData);
            });
        }
    }
}
