/*
 * Reads and updates remote fine tuning ratings for the registered hearing instruments, by default
 * requiring registration and ROS consent. The last fetched ratings are cached in
 * RemoteFineTuningRatingsModel, whose setter raises RemoteFineTuningRatingsModelChanged on each
 * change. Fetching needs ROS availability from the consent handler. A successful update or
 * ReInitialize clears the cache to null.
 */
using System;
using System.Threading.Tasks;

using Common.Logging;

using CyveZo.XPlatform.CloudCommonData.Models;

using Cloud.Extensions;
using Model;

namespace Cloud
{
    class CloudFR : CloudBase, ICloudFR
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudFR>();

        RemoteFineTuningRatingsModel _remoteFineTuningRatingsModel;

        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.Registered | CloudCallChecks.ROSConsent; }
        }

        public event EventHandler RemoteFineTuningRatingsModelChanged;

        public RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel
        {
            get
            {
                return _remoteFineTuningRatingsModel;
            }

            private set
            {
                // Raised only on a change, with this handler as sender, so clearing an already
                // null cache raises nothing.
                if (value != _remoteFineTuningRatingsModel)
                {
                    _remoteFineTuningRatingsModel = value;
                    RemoteFineTuningRatingsModelChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Cloud handler to read/write RFT ratings
        /// </summary>
        /// <param name="manager"> cloud manager</param>
        internal CloudFR(CloudManager manager) : base(manager)
        {
        }

        public Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync()
        {
            // Without ROS availability (false or unset), no cloud call is made: the cache is
            // cleared and a completed task holding null is returned.
            if (_manager._cloudConsent.CloudAvailability.IsRosAvailable == true)
            {
                return InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();

                    var leftInfo = CurrentRegistrationInfo.HILeftModel;
                    var rightInfo = CurrentRegistrationInfo.HIRightModel;

                    var fittingRatings = await cloudAgent.GetFittingRatingAsync(leftInfo, rightInfo);

                    // The assignment caches the ratings, raises the event if they changed, and is
                    // also the returned value.
                    return RemoteFineTuningRatingsModel = fittingRatings;
                });
            }

            RemoteFineTuningRatingsModel = null;
            return Task.FromResult(RemoteFineTuningRatingsModel);
        }

        public Task<bool> UpdateFittingRatingAsync(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel)
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();

                var leftInfo = CurrentRegistrationInfo.HILeftModel;
                var rightInfo = CurrentRegistrationInfo.HIRightModel;

                var success = await cloudAgent.UpdateFittingRatingAsync(leftInfo, rightInfo, remoteFineTuningRatingsModel);

                // A successful update clears the cache, so the next GetFittingRatingAsync fetches
                // again. On failure the cached ratings stay.
                if (success)
                {
                    RemoteFineTuningRatingsModel = null;
                    return true;
                }

                return false;
            });
        }

        internal override void ReInitialize()
        {
            base.ReInitialize();
            // Clearing through the setter raises the change event when ratings were cached.
            RemoteFineTuningRatingsModel = null;
        }
    }
}
