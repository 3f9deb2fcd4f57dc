using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// What a serialised package holds: its header and one assignment per payload.
    /// </summary>
    public class PackageMetadata
    {
        public PackageInformation PackageInformation { get; set; }

        public List<PayloadAssignment> PayloadAssignments { get; set; }
    }
}
