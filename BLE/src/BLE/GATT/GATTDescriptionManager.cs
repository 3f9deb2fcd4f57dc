/*
 * Loads GATT server descriptions from XML resources embedded in the assembly and keeps one per
 * platform. GetDescription checks the cache, picks a resource name from the platform, hands that
 * stream to Load and stores what comes back. Load deserializes the XML and links each
 * characteristic back to the service that contains it. BLENameManagerFactory builds the manager
 * through the IManagerFactory contract and awaits its initialization, which completes at once.
 */
using Common;
using CyveZo.XPlatform.Logging;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;

namespace BLE.GATT
{
    /// <summary>
    /// Handles loading of classes from GATT description files
    /// </summary>
    public class GATTDescriptionManager : IGATTDescriptionManager
    {
        /// <summary>
        /// One cached description per platform; instruments connecting side by side load at the
        /// same time, so the cache is taken under its lock and the last load is kept.
        /// </summary>
        private readonly Dictionary<GATTDescriptionPlatform, GATTServerDescription> _commonDescription = new Dictionary<GATTDescriptionPlatform, GATTServerDescription>();

        public Task InitializeService()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Virtual, so a subclass can supply another parsing path; GetDescription goes through it
        /// for every resource it loads.
        /// </summary>
        public virtual Task<GATTServerDescription> Load(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GATTServerDescription));
            GATTServerDescription result = (GATTServerDescription)serializer.Deserialize(stream);
            // Each characteristic is given a reference to its containing service, so code that
            // holds only a characteristic from a lookup can reach its service.
            foreach (GATTServiceDescription service in result.Services)
                foreach (GATTCharacteristic characteristic in service.Characteristics)
                    characteristic.Service = service;
            return Task.FromResult(result);
        }

        public virtual async Task<GATTServerDescription> GetDescription(GATTDescriptionPlatform platform)
        {
            GATTServerDescription result;
            // A cache hit returns at once. The lock is released before loading because C# does not
            // allow await inside a lock block.
            lock (_commonDescription)
                if (_commonDescription.TryGetValue(platform, out result))
                    return result;

            var assembly = typeof(GATTServerDescription).GetTypeInfo().Assembly;
            // Palpatine6 and any platform not listed below fall to the default case and get
            // CommonServiceDescription.xml.
            switch(platform){
                case GATTDescriptionPlatform.Palpatine6DFU:
                    result = await Load(assembly.GetManifestResourceStream("DFUServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Dooku1:
                    result = await Load(assembly.GetManifestResourceStream("DookuServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Dooku2:
                    result = await Load(assembly.GetManifestResourceStream("Dooku2ServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.NonGN:
                    result = await Load(assembly.GetManifestResourceStream("NonGNServiceDescription.xml"));
                    break;
                default:
                    result = await Load(assembly.GetManifestResourceStream("CommonServiceDescription.xml"));
                    break;
            }
            // Written under the same lock as the read above, as is every access to the dictionary
            // in this class.
            lock (_commonDescription)
                _commonDescription[platform] = result;
            return result;
        }
    }

    /// <summary>
    /// Creates GATTDescriptionManager instances; it declares no dependencies and reports Lazy as
    /// its initialization mode.
    /// </summary>
    public class BLENameManagerFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            GATTDescriptionManager manager = new GATTDescriptionManager();
            await manager.InitializeService();
            return manager;
        }

        public List<System.Type> Dependencies
        {
            get { return null; }
        }

        public ManagerInitializationMode InitializationMode
        {
            get { return ManagerInitializationMode.Lazy; }
        }
    }
}
