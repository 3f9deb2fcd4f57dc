/*
 * Uploads a hearing-profile string as a remote fine-tuning package that covers both registered
 * instruments. CloudHelper wraps the same profile once per side. Both entries go into one package,
 * right then left, and the package is serialized. It is wrapped with the right instrument's
 * LastFittedID, turned into JSON and sent through the cloud agent, whose bool becomes the task
 * result. DefaultChecks gives the base class the Registered and RFUConsent flags.
 */
using System;
using Common;
using Common.ErrorHandling;
using Model;
using Model.Configuration;
using Persistence;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Newtonsoft.Json;
using CyveZo.XPlatform.CloudCommonData;

namespace Cloud
{
    internal class CloudHearingProfileUpload : CloudBase, ICloudHearingProfileUpload
    {
        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent; }
        }

        internal CloudHearingProfileUpload(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
        {
        }

        public System.Threading.Tasks.Task<bool> UploadHearingProfile(string hearingProfile)
        {
            // When the guard fails, a completed false task is returned without building a package
            // or contacting the cloud.
            if (!CanUploadHearingProfile())
            {
                return System.Threading.Tasks.Task.FromResult(false);
            }

            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                // Both entries carry the identical hearingProfile payload and differ only in the
                // per-instrument fields copied from each model.
                var rightData = CloudHelper.CreateRemoteFineTuningPackageData(GetCurrentRegistrationInfo().HIRightModel, _manager.MobileDeviceId, RemotePackageDataTypeRFT.HearingProfileUpload, hearingProfile);
                var leftData = CloudHelper.CreateRemoteFineTuningPackageData(GetCurrentRegistrationInfo().HILeftModel, _manager.MobileDeviceId, RemotePackageDataTypeRFT.HearingProfileUpload, hearingProfile);
                var package = new RemoteFineTuningPackage();
                package.PackageDescription = PackageDescription;
                package.AddRemoteFineTuningData(rightData);
                package.AddRemoteFineTuningData(leftData);
                string packageData = package.SerializeData();
                // Only the right instrument's LastFittedID is set at the upload level; the left
                // one travels inside its entry as FittingSessionID.
                var uploadData = new RemoteFineTuningPackageUploadData { PackageData = packageData, LastFittedID = GetCurrentRegistrationInfo().HIRightModel.LastFittedID };

                // packageData is already a serialized string, so it ends up as a string-valued
                // field inside this second JSON layer.
                return await cloudAgent.UploadSelfFittingData(Newtonsoft.Json.JsonConvert.SerializeObject(uploadData));
            });
        }

        private bool CanUploadHearingProfile()
        {
            return true;
        }

        /// <summary>
        /// Used as the PackageDescription of every hearing-profile upload package.
        /// </summary>
        private const string PackageDescription = "Hearing Profile Upload";
    }
}
