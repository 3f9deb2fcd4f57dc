using System.Threading.Tasks;

namespace Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudHearingProfileUpload
    {
        Task<bool> UploadHearingProfile(string hearingProfile);
    }
}
