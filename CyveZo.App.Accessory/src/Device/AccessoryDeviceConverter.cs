/*
 * Rebuilds an accessory device from JSON. ReadJson pulls out the fields the device constructors
 * need and decodes the Base64 configuration and bonding caches. AccessoryDeviceFactory then picks
 * the concrete class from the advertisement package, and the serializer populates that new
 * object's properties from the same JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.App.Accessory.Scanning;

namespace CyveZo.App.Accessory.Device
{
    public class AccessoryDeviceConverter : JsonConverter
    { 
        /// <summary>
        /// Returning false makes Json.NET write devices with its default serializer, so WriteJson
        /// is not reached in normal use.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanRead => true;
        
        public override bool CanConvert(Type objectType) => objectType == typeof(AccessoryDevice);
        
        public override object ReadJson(JsonReader reader, Type objectType, 
            object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var name = (string)jsonObject["Name"];
            var uuid = (Guid)jsonObject["UUID"];
            var isDemoDeviceToken = jsonObject.GetValue("IsDemoDevice");
            // A missing IsDemoDevice property counts as false.
            var isDemoDevice = isDemoDeviceToken != null && (bool) isDemoDeviceToken;
            var configurationCache = Convert.FromBase64String(jsonObject["ConfigurationCache"]?.ToString() ?? string.Empty);
            // The package is parsed as its own document with VersionConverter, so its version
            // fields load whether they are stored as strings or as objects.
            var advertisementPackage = JsonConvert.DeserializeObject<AccessoryAdvertisementPackage>(jsonObject["AdvertisementPackage"]?.ToString() ?? string.Empty, new VersionConverter());
            var bondingListCache = GetBondingListCache(jsonObject);
            var newAccessoryDevice = AccessoryDeviceFactory.CreateAccessoryDevice(name, uuid, configurationCache, advertisementPackage, bondingListCache, isDemoDevice);
            // Replace makes Populate assign fresh collections instead of adding to ones the
            // constructor already filled. The setting stays on the shared serializer after this
            // call.
            serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
            serializer.Populate(jsonObject.CreateReader(), newAccessoryDevice);
            return newAccessoryDevice;
        }
        
        private static List<byte[]> GetBondingListCache(JObject jsonObject)
        {
            // The cache is a JSON array of Base64 strings, and each becomes one byte array in the
            // same order.
            var bondingListCacheString = JsonConvert.DeserializeObject<List<string>>(jsonObject["BondingListCache"]?.ToString() ?? string.Empty);
            return bondingListCacheString?.Select(Convert.FromBase64String).ToList();
        }
        
        // Do not write Json directly in this code, as it will create a recursive loop. 
        // Use default serialization instead (JsonWriter writer)
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new InvalidOperationException("Use default serialization.");
    }
}
