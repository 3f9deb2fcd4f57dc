/*
 * Reads device history records from a hearing instrument using a challenge issued by the cloud,
 * and uploads them. SendDeviceHistoryRecordsAsync runs under the default registration and
 * RFU-consent checks and calls VerifyCanLogData. It base64-encodes the bytes returned by
 * ReadDeviceHistoryRecordsDataAsync into a single DHRData remote content package carrying the
 * instrument's fitting mode, serializes it and submits it. A null or empty read sends nothing.
 */
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.App.Persistence;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Cloud;
using Newtonsoft.Json;

namespace CyveZo.App.Cloud
{
	class CloudDHR : CloudBase, ICloudDHR
	{
		static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudDHR>();

		/// <summary>
		/// Both registration and RFU consent are required before any record is sent.
		/// </summary>
		internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.RFUConsent;

		internal CloudDHR(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
			: base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
		{
		}

		public Task SendDeviceHistoryRecordsAsync(IHearingInstrument hearingInstrument)
		{
			return InvokeCloudCall(async () =>
			{
				VerifyCanLogData();

				var agent = await GetCloudAgent();

				byte[] dhrFromInstrument = await ReadDeviceHistoryRecordsDataAsync(hearingInstrument);
				// The reader returns null for both missing and empty data, so one check covers
				// both cases.
				if (dhrFromInstrument == null)
				{
					return;
				}

				Logger.Trace("dhrFromInstrument: {0}", new LogArgumentDeferred(() => JsonConvert.SerializeObject(dhrFromInstrument)));

				// The raw bytes travel as a base64 string inside the package, tagged with the
				// instrument model and the mobile device id.
				var remoteContentPackage = CloudHelper.CreateRemoteContentPackageData(hearingInstrument.ToHIDataModel(), _manager.MobileDeviceId, RemotePackageDataTypeContent.DHRData, System.Convert.ToBase64String(dhrFromInstrument));
				remoteContentPackage.DeviceFittingMode = hearingInstrument.GetDeviceFittingMode();
				var remoteContentPackages = new RemoteContentPackage();
				remoteContentPackages.AddRemoteContentData(remoteContentPackage);

				var serializedContent = remoteContentPackages.SerializeData();

				Logger.Trace("SubmitDhrDataAsync: serializedContent = '{0}'", serializedContent);

				await agent.SubmitDhrDataAsync(serializedContent);

			});
		}

		/// <summary>
		/// The challenge arrives as base64 and is decoded before being handed to the instrument.
		/// This method does not go through InvokeCloudCall, so direct callers get no registration
		/// or consent checks.
		/// </summary>
		public async Task<byte[]> ReadDeviceHistoryRecordsDataAsync(IHearingInstrument hi)
		{
			var agent = await GetCloudAgent();

			var challengeBytes =
				ConversionHelpers.GetBytesFromBase64EncodedString(await agent.GetHearingInstrumentsChallengeAsync());

			var data = await hi.GetDeviceHistoryRecordAsync(challengeBytes);
			// An empty array is normalised to null so callers need only a null check.
			if (data == null || data.Length < 1)
			{
				return null;
			}

			return data;
		}
	}
}
