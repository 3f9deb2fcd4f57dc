/*
 * Reads System.Version values inside an advertisement package. It accepts null, a dotted string,
 * or an object with Major, Minor, Build and Revision fields, and it does not support writing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.App.Accessory.Device
{
    public class VersionConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // A string such as "1.2.3" becomes version 1.2.3; a malformed string is rethrown as
            // NotSupportedException carrying the raw text.
            if (reader.TokenType == JsonToken.String)
            {
                try
                {
                    return new Version((string)reader.Value);
                }
                catch (Exception ex)
                {
                    throw new NotSupportedException($"Error parsing version string: {reader.Value}", ex);
                }
            }

            JObject obj = JObject.Load(reader);
            // All four fields are read, so {"Major":1,"Minor":2,"Build":3,"Revision":4} gives
            // 1.2.3.4.
            return new Version((int)obj["Major"], (int)obj["Minor"], (int)obj["Build"], (int)obj["Revision"]);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }
    }
}
