/*
 * Thin wrapper over Newtonsoft.Json's JsonConvert with default settings, turning JSON strings into
 * objects and back.
 */
using Newtonsoft.Json;

namespace Gandalf.Consent.Proxy
{
    public class JsonSerializerForTests
    {
        public T Deserialize<T>(string serializedObject)
        {
            return JsonConvert.DeserializeObject<T>(serializedObject);
        }

        public string Serialize(object serializableObject)
        {
            return JsonConvert.SerializeObject(serializableObject);
        }
    }
}
