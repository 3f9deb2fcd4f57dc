/*
 * Sends a hearing instrument's device history record to the cloud. The agent supplies a challenge,
 * and the instrument returns its record for that challenge. The record is wrapped as base64 in a
 * remote content package together with the instrument model and mobile device id, then serialized
 * and submitted. Calls use the default checks: registration and RFU consent.
 */
using Common.Logging;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.Helpers;
using System;
using System.Threading.Tasks;

namespace Cloud
{
    using Extensions;
    using Model;
    class CloudDHR : CloudBase, ICloudDHR
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudDHR>();

        internal override CloudCallChecks DefaultChecks
        {
            get
            {
                return CloudCallChecks.Registered | CloudCallChecks.RFUConsent;
            }
        }

        internal CloudDHR(CloudManager manager) : base(manager)
        {
        }

        public Task SendDeviceHistoryRecordsAsync(Model.IHearingInstrument hi)
        {
            return InvokeCloudCall(async () =>
            {
                // Checked before the challenge is fetched or the instrument is asked for anything.
                VerifyCanLogData();

                var cloudAgent = await _manager.GetCloudAgent();
                // The challenge arrives as base64 and is handed to the instrument as raw bytes.
                var byteArr = ConversionHelpers.GetBytesFromBase64EncodedString(await cloudAgent.GetHearingInstrumentsChallengeAsync());
                var pkg = new RemoteContentPackage();

                byte[] dhrFromInstrument = await hi.GetDeviceHistoryRecordAsync(byteArr);

                // A null or empty record ends the call quietly, and nothing is submitted.
                if (dhrFromInstrument == null || dhrFromInstrument.Length < 1)
                {
                    return;
                }
                logger.Trace("dhrFromInstrument: {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(dhrFromInstrument)));

                var dataModel = hi.ToHIDataModel();

                pkg.AddRemoteContentData(
                  CloudHelper.CreateRemoteContentPackageData(
                      dataModel,
                      _manager.MobileDeviceId,
                      RemotePackageDataTypeContent.DeviceHistoryRecord,
                      Convert.ToBase64String(dhrFromInstrument)
                  )
              );

                var serializedContent = pkg.SerializeData();
                logger.Trace("SubmitDhrDataAsync: serializedContent = '{0}'", serializedContent);

                await cloudAgent.SubmitDhrDataAsync(serializedContent);
            });
        }

    }
}
