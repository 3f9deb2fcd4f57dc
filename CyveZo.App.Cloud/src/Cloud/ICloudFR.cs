/*
 * Exposes the current fitting-rating model and a change event, plus asynchronous methods that
 * fetch the rating and submit an update.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    public interface ICloudFR
    {
        RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel { get; }

        event EventHandler RemoteFineTuningRatingsModelChanged;

        Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync();

        Task<bool> UpdateFittingRatingAsync(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel);
    }
}
