using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK
{
    /// <summary>
    /// Messages as JSON objects; properties left null are not written.
    /// </summary>
    public class RemoteCommunicationJalvivikSerializer : IRemoteCommunicationSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public string Serialize(RemoteMessage message)
        {
            return JsonConvert.SerializeObject(message, Settings);
        }

        /// <exception cref="JsonException">the text is not such a message</exception>
        public RemoteMessage Deserialize(string data)
        {
            return JsonConvert.DeserializeObject<RemoteMessage>(data, Settings) ?? throw new JsonSerializationException("Empty remote message");
        }
    }
}
