/*
 * Loads GATT server descriptions from XML resources embedded in the assembly and caches one per
 * platform. GetDescription checks the cache and picks a resource name by platform. It then calls
 * Load to deserialize the XML and link each characteristic back to its service, and stores the
 * result. InitializeService does no work, so the manager is usable once constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CyveZo.App.Common;

namespace CyveZo.App.HI.GATT
{
    public class GATTDescriptionManager : IGATTDescriptionManager
    {
        /// <summary>
        /// Filled only by GetDescription, so later calls for the same platform return the same
        /// instance and any change to it is shared by all callers.
        /// </summary>
        private readonly Dictionary<GATTDescriptionPlatform, GATTServerDescription> _commonDescription = new Dictionary<GATTDescriptionPlatform, GATTServerDescription>();

        public Task InitializeService()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Virtual, so a subclass can change how a stream becomes a description; GetDescription
        /// goes through it on every cache miss.
        /// </summary>
        public virtual Task<GATTServerDescription> Load(Stream stream)
        {
            var xmlSerializer = new XmlSerializer(typeof(GATTServerDescription));
            var serverDescription = (GATTServerDescription)xmlSerializer.Deserialize(stream);

            // Initialize the serviceRef in characteristics and perform a sort of reverse lookup
            foreach (var serviceDescription in serverDescription.Services)
            {
                foreach (var characteristic in serviceDescription.Characteristics)
                {
                    characteristic.Service = serviceDescription;
                }
            }

            return Task.FromResult(serverDescription);
        }

        public virtual async Task<GATTServerDescription> GetDescription(GATTDescriptionPlatform platform)
        {
            // A cache hit returns without reading any resource.
            if (_commonDescription.TryGetValue(platform, out var description))
            {
                return description;
            }
            // Resources are read by manifest name from the assembly that defines
            // GATTServerDescription.
            var assembly = typeof(GATTServerDescription).GetTypeInfo().Assembly;

            switch (platform)
            {
                case GATTDescriptionPlatform.Palpatine6:
                    description = await Load(assembly.GetManifestResourceStream("Palpatine6ServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Palpatine6DFU:
                    description = await Load(assembly.GetManifestResourceStream("DFUServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Dooku1:
                    description = await Load(assembly.GetManifestResourceStream("DookuServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Dooku2:
                    description = await Load(assembly.GetManifestResourceStream("Dooku2ServiceDescription.xml"));
                    break;
                // Dooku3 loads the Omnia-named file, while Dooku3_1 loads the file with the plain
                // Dooku3 name.
                case GATTDescriptionPlatform.Dooku3:
                    description = await Load(assembly.GetManifestResourceStream("Dooku3ServiceDescriptionOmnia.xml"));
                    break;
                case GATTDescriptionPlatform.Dooku3_1:
                    description = await Load(assembly.GetManifestResourceStream("Dooku3ServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.Mystique1:
                    description = await Load(assembly.GetManifestResourceStream("MystiqueServiceDescription.xml"));
                    break;
                case GATTDescriptionPlatform.NonGN:
                    description = await Load(assembly.GetManifestResourceStream("NonGNServiceDescription.xml"));
                    break;
                // Any platform value without its own case falls back to the common description.
                default:
                    description = await Load(assembly.GetManifestResourceStream("CommonServiceDescription.xml"));
                    break;
            }
            // Dictionary.Add throws if the platform key is already present, so this line relies on
            // the cache miss checked above.
            _commonDescription.Add(platform, description);
            return description;
        }
    }
}
