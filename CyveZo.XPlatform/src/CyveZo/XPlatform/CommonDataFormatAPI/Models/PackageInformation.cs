using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Header of a serialised package.
    /// </summary>
    public class PackageInformation
    {
        public DateTimeOffset CreationTime { get; set; }

        public string Description { get; set; }
    }
}
