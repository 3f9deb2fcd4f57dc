using System.Collections.Generic;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// A remote service request: the instruments' settings, the answers and the patient's message, serialised for the cloud.
    /// </summary>
    public class RemoteServicePackage
    {
        private readonly List<RemoteServiceRequestPackageData> _packageContents = new List<RemoteServiceRequestPackageData>();

        public string PackageDescription { get; set; }

        public void AddRemoteServiceRequest(RemoteServiceRequestPackageData data)
        {
            _packageContents.Add(data);
        }

        public string SerializeData()
        {
            return RemotePackageFormat.Serialize(PackageDescription, _packageContents, nameof(RemoteServiceRequestPackageData.RsrType));
        }
    }
}
