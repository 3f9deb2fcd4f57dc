/*
 * Turns JSON signal text into a BaseSignal subclass chosen by the data channel it arrived on.
 * Command requests and responses get a second pass: the JSON is parsed again as dynamic to read
 * RqId as text. That text is parsed to a Guid and written onto the object through OverWriteRqId.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gandalf.OpenTok.SignalProtocol
{
    public static class BaseSignalDeserializer
    {
        public static BaseSignal DeserializeSignal(DataChannel dataChannel, string json)
        {
            switch (dataChannel)
            {
                case DataChannel.ActionInfoMessage:
                    return JsonConvert.DeserializeObject<ActionInfoMessage>(json);
                case DataChannel.ChatMessage:
                    return JsonConvert.DeserializeObject<ChatMessage>(json);
                case DataChannel.CommandRq:
                    return DeserializeCommandRq(json);
                case DataChannel.CommandRs:
                    return DeserializeCommandRs(json);
                case DataChannel.HandShakeInfo:
                    return JsonConvert.DeserializeObject<HandShakeInfo>(json);
                // These channels, and any unknown value, throw NotSupportedException, so callers
                // must only pass channels that have a case above.
                case DataChannel.Undefined:
                case DataChannel.RemoteFittingData:
                case DataChannel.DS:
                case DataChannel.Pairing:
                default:
                    throw new NotSupportedException();
            }
        }

        private static CommandRq DeserializeCommandRq(string json)
        {
            var commandRq = JsonConvert.DeserializeObject<CommandRq>(json);
            var dynamicJson = JsonConvert.DeserializeObject<dynamic>(json);

            string rqId = GetValueFromContainer(dynamicJson, "RqId");
            // The TryParse result is ignored. A missing or malformed RqId leaves g at
            // default(Guid), and that still overwrites the id.
            Guid.TryParse(rqId, out var g);
            commandRq.OverWriteRqId(g);

            return commandRq;
        }

        private static CommandRs DeserializeCommandRs(string json)
        {
            var commandRs = JsonConvert.DeserializeObject<CommandRs>(json);
            var dynamicJson = JsonConvert.DeserializeObject<dynamic>(json);

            string rqId = GetValueFromContainer(dynamicJson, "RqId");
            Guid.TryParse(rqId, out var g);
            commandRs.OverWriteRqId(g);

            return commandRs;
        }

        /// <summary>
        /// Walks the top-level properties of a parsed JSON object and returns the first exact,
        /// case-sensitive name match as text. A null container or no match yields null. A container
        /// whose items aren't JProperty, such as a JSON array, throws inside the loop, and because
        /// the exception is swallowed that also yields null.
        /// </summary>
        private static dynamic GetValueFromContainer(dynamic container, string propertyName)
        {
            try
            {
                if (container != null)
                {
                    foreach (JProperty item in container)
                    {
                        if (item.Name == propertyName)
                        {
                            return item.Value.ToString();
                        }
                    } 
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }
    }
}
