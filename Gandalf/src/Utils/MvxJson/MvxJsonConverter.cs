/*
 * Implements the MvvmCross JSON and text serializer interfaces on top of Newtonsoft.Json. Every
 * method, the stream overload included, uses one settings object built once in the static
 * constructor. As a result, enums are written as names through MvxEnumJsonConverter, dates in ISO
 * 8601 form, and reference loops are serialized instead of raising an error.
 */
using System;
using System.IO;
using MvvmCross.Platform.Platform;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gandalf.Utils.MvxJson
{
    public class MvxJsonConverter : IMvxJsonConverter, IMvxTextSerializer
    {
        private static readonly JsonSerializerSettings Settings;

        static MvxJsonConverter()
        {
            Settings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                Converters =
                    new List<JsonConverter>() {
                        new MvxEnumJsonConverter()
                    },
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
        }

        public T DeserializeObject<T>(string inputText)
        {
            return JsonConvert.DeserializeObject<T>(inputText, Settings);
        }

        public string SerializeObject(object toSerialise)
        {
            return JsonConvert.SerializeObject(toSerialise, Formatting.None, Settings);

        }

        public object DeserializeObject(Type type, string inputText)
        {
            return JsonConvert.DeserializeObject(inputText,type,Settings);
        }

        public T DeserializeObject<T>(Stream stream)
        {
            var jsonSerializer = JsonSerializer.Create(Settings);

            // Disposing the StreamReader also closes the stream the caller passed in.
            using (var streamReader = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                return jsonSerializer.Deserialize<T>(jsonTextReader);
            }
        }
    }
}
