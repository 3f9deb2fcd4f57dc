/*
 * Fetches and updates fine-tuning ratings for the registered left and right hearing instruments
 * through the cloud agent, and keeps the latest fetched ratings in RemoteFineTuningRatingsModel.
 * The property raises RemoteFineTuningRatingsModelChanged whenever its value changes.
 * GetFittingRatingAsync fills that cache only when the consent data reports ROS as available, and
 * clears it otherwise. A successful UpdateFittingRatingAsync and ReInitialize also clear it. Both
 * cloud operations run inside the base class's InvokeCloudCall, and DefaultChecks gives the base
 * class the Registered and ROSConsent flags.
 */
using System;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData.Models.Metrics;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using Newtonsoft.Json;

namespace CyveZo.App.Cloud
{
    internal class CloudFR : CloudBase, ICloudFR
    {
        /// <summary>
        /// Gives the base class the combined Registered and ROSConsent flags as this component's
        /// default call checks.
        /// </summary>
        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.Registered | CloudCallChecks.ROSConsent; }
        }

        /// <summary>
        /// Raised only from the private setter, and only when the assigned value differs from the
        /// current one, so clearing an already-null cache fires nothing.
        /// </summary>
        public event EventHandler RemoteFineTuningRatingsModelChanged;

        RemoteFineTuningRatingsModel _remoteFineTuningRatingsModel;

        public RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel
        {
            get
            {
                return _remoteFineTuningRatingsModel;
            }

            private set
            {
                // Uses the type's != operator, so assigning an equal value leaves both the field
                // and the subscribers untouched.
                if (value != _remoteFineTuningRatingsModel)
                {
                    _remoteFineTuningRatingsModel = value;
                    // Handlers run synchronously after the field is written, so reading the
                    // property inside a handler already returns the new value.
                    RemoteFineTuningRatingsModelChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        internal CloudFR(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
        {
        }

        public System.Threading.Tasks.Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync()
        {
            // Any value other than true takes the else branch, including null if the flag is
            // nullable.
            if (GetCloudConsent().CloudAvailability.IsRosAvailable == true)
            {
                return InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();
                    // Registration info is read inside the delegate, so the call uses the
                    // instruments registered at the time it runs.
                    var hiLeft = GetCurrentRegistrationInfo().HILeftModel;
                    var hiRight = GetCurrentRegistrationInfo().HIRightModel;
                    var ratings = await cloudAgent.GetFittingRatingAsync(hiLeft, hiRight);
                    // The assignment stores the ratings, firing the change event if they differ,
                    // and also yields them as the task result.
                    return RemoteFineTuningRatingsModel = ratings;
                });
            }
            else
            {
                // Drops any earlier cached ratings once ROS is unavailable, notifying subscribers
                // if a value had been held.
                RemoteFineTuningRatingsModel = null;
                // Returns an already completed task holding null, without any cloud call.
                return System.Threading.Tasks.Task.FromResult<RemoteFineTuningRatingsModel>(RemoteFineTuningRatingsModel);
            }
        }

        public System.Threading.Tasks.Task<bool> UpdateFittingRatingAsync(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel)
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var hiLeft = GetCurrentRegistrationInfo().HILeftModel;
                var hiRight = GetCurrentRegistrationInfo().HIRightModel;
                var updated = await cloudAgent.UpdateFittingRatingAsync(hiLeft, hiRight, remoteFineTuningRatingsModel);
                if (updated)
                {
                    // After a successful update the cache is cleared so the next
                    // GetFittingRatingAsync fetches fresh data; a false result keeps the old
                    // cache.
                    RemoteFineTuningRatingsModel = null;
                    return true;
                }

                return false;
            });
        }

        internal override void ReInitialize()
        {
            // Base state is reset first, then the cached ratings are dropped, which raises the
            // change event if any were held.
            base.ReInitialize();

            RemoteFineTuningRatingsModel = null;
        }

        static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudFR>();
    }
}
