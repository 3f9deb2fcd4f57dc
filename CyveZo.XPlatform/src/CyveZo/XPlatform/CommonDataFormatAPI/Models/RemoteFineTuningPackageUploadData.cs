namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// A serialised remote fine-tuning package as uploaded, with the fitting it belongs to.
    /// </summary>
    public class RemoteFineTuningPackageUploadData
    {
        public string PackageData { get; set; }

        public ulong LastFittedID { get; set; }
    }
}
