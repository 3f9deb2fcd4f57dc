using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Gandalf.ViewModels.FittingRating
{
    /// <summary>
    /// Reads and updates the fitting rating in the cloud; FittingRatingSubmitted is raised after a
    /// successful submit.
    /// </summary>
    public interface IFittingRatingRepository
    {
        event EventHandler FittingRatingSubmitted;

        Task<RemoteFineTuningRatingsModel> GetFittingRating();
        Task<bool> SubmitFittingRating(RemoteFineTuningRatingsModel remoteFineTuningRatingsModel);
        Task RemindAnotherTime();
    }
}
