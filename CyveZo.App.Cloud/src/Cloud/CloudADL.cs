/*
 * Uploads adaptive-learning (ADL) data for hearing instruments in one remote content package. It
 * runs inside the base class's InvokeCloudCall using the default checks declared here. Each
 * instrument is paired by index with an ADLInfo. Entries that carry data become package items
 * holding the serialized ADLPackageDataModel. The package is sent through the manager's cloud
 * agent only when at least one item was added.
 */
using System;
using System.Threading.Tasks;

using Model;
using Common.Logging;
using static Common.Logging.LogProvider;

using Cloud.Extensions;

using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

using TaskEx = System.Threading.Tasks.Task;

using CommonDataFormatAPI = CyveZo.XPlatform.CommonDataFormatAPI;
using Helpers = CyveZo.XPlatform.Helpers;

namespace Cloud
{
	internal class CloudADL : CloudBase, ICloudADL
	{
		private static readonly ILogger logger = LogManager.GetLogger<CloudADL>();

		/// <summary>
		/// Both flags are combined, so a call through this class is subject to the Registered check
		/// and the RFU consent check.
		/// </summary>
		internal override CloudCallChecks DefaultChecks
		{
			get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent; }
		}

		internal CloudADL(CloudManager manager)
			: base(manager)
		{
		}

		/// <summary>
		/// Uploads ADL data to the cloud.
		/// </summary>
		/// <param name="hiArray">The hearing instruments to upload data for.</param>
		/// <param name="adlInfoArray">The data to upload.</param>
		public TaskEx SendADLInfoAsync(IHearingInstrument[] hiArray, ADLInfo[] adlInfoArray)
		{
			return InvokeCloudCall(async () =>
			{
				// Runs before the null-argument checks.
				VerifyCanLogData();

				if (adlInfoArray == null) throw new ArgumentNullException(nameof(adlInfoArray));
				if (hiArray == null) throw new ArgumentNullException(nameof(hiArray));

				ICloudAgent client = await _manager.GetCloudAgent();

				int instumentCount = hiArray.Length;
				CommonDataFormatAPI.RemoteContentPackage package = new CommonDataFormatAPI.RemoteContentPackage();

				// Loops over hiArray.Length and reads adlInfoArray at the same index, so
				// adlInfoArray needs at least that many entries. Any extra entries are ignored.
				for (int i = 0; i < instumentCount; i++)
				{
					byte[] adlData = adlInfoArray[i].ADLData;

					// Null or empty ADL data means that instrument adds nothing to the package.
					if (adlData != null && adlData.Length >= 1)
					{
						IHearingInstrument instrument = hiArray[i];

						HearingInstrumentDataModel hi = instrument.ToHIDataModel();

						ADLPackageDataModel adlModel = new ADLPackageDataModel()
						{
							Side = instrument.Side.ToCloudEarSide().ToXEarSide(),
							FittedPrograms = (uint)instrument.NbOfFittedManualPrograms,
							ProgramEnvironmentIds = instrument.GetNativeEnvironmentIdsArray(),
							ADLRawData = Convert.ToBase64String(adlData)
						};

						CommonDataFormatAPI.Models.RemoteContentPackageData p;

						p = CloudHelper.CreateRemoteContentPackageData(
							hi,
							_manager.MobileDeviceId,
							RemotePackageDataTypeContent.AdaptiveLearning,
							Helpers.Serializer.Serialize(adlModel));

						package.AddRemoteContentData(p);
					}
				}

				// If every entry was skipped, no network call is made and the task completes
				// normally.
				if (package.PackageContents != null && package.PackageContents.Count > 0)
				{
					var adlData = package.SerializeData();
					logger.Trace("SubmitAdlDataAsync: adlData = '{0}'", adlData);
					await client.SubmitAdlDataAsync(adlData);
				}

				return;
			});
		}
	}
}
