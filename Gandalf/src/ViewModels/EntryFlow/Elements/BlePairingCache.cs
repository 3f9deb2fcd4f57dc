/*
 * Holds BLE pairing records, each a device UUID, a connection side and an IsNew flag, serialized
 * to JSON with Newtonsoft attributes. The constructor fills Items from the base cache's Load,
 * lookups search that list by UUID, and the base class is told that two records are the same entry
 * when their UUIDs match.
 */
using System;
using System.Linq;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Newtonsoft.Json;

namespace Gandalf.ViewModels.EntryFlow.Elements
{
    public class BlePairingCache : AbstractItemCache<BlePairingCacheItem>
    {
        const string LocalDataFileName = @"BlePairingCache.json";

        public BlePairingCache() : this(LocalDataFileName)
        {
        }

        protected BlePairingCache(string filename) : base(LocalDataFileName)
        {
            this.Items = Load();
        }

        public BlePairingCacheItem GetByRsrId( Guid deviceUuid)
        {
            // Returns the first record with a matching UUID, or null when none matches.
            return this.Items.FirstOrDefault(x => x.DeviceUuid == deviceUuid);
        }

        protected override bool AreSameIdentity(BlePairingCacheItem a, BlePairingCacheItem b)
        {
            // Identity uses DeviceUuid alone, so two records that differ only in Side or IsNew
            // count as the same entry.
            return a.DeviceUuid == b.DeviceUuid;
        }
    }

    public class BlePairingCacheItem : ICacheItem
    {
        /// <summary>
        /// With no name given, this property is written under its C# name "IsNew", while the other
        /// two use the lowercase names shown.
        /// </summary>
        [JsonProperty]
        public bool IsNew { get; set; }

        [JsonProperty("deviceuuid")]
        public Guid DeviceUuid { get; set; }

        [JsonProperty("side")]
        public ConnectionSide Side { get; set; }
    }
}
