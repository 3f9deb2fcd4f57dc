using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudFR
    {
        /// <summary>
        /// Holds the last loaded ratings; RemoteFineTuningRatingsModelChanged fires when it
        /// changes.
        /// </summary>
        RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel { get; }

        Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync();

        Task<bool> UpdateFittingRatingAsync(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel);

        event EventHandler RemoteFineTuningRatingsModelChanged;
    }
}
