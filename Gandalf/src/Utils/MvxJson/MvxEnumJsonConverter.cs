/*
 * Newtonsoft.Json converter that writes any enum as its member name and reads it back by parsing
 * that name, so enum values travel as strings, not numbers.
 */
using System;
using Newtonsoft.Json;
using System.Reflection;

namespace Gandalf.Utils.MvxJson
{
    public class MvxEnumJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType.GetTypeInfo().IsEnum);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string enumName = reader.Value.ToString();
            return Enum.Parse(objectType, enumName);
        }
    }
}
