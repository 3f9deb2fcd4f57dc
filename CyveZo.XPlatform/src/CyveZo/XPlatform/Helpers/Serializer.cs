using Newtonsoft.Json;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// The JSON form in which payloads travel inside the cloud packages.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
