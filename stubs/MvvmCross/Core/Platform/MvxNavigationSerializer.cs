// Stand-in for MvvmCross 5.1 (not served): writes view model requests as text, as intents carry them.
using System;
using System.Collections.Generic;
using System.Text.Json;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxNavigationSerializer
    {
        IMvxTextSerializer Serializer { get; }
    }

    public class MvxNavigationSerializer : IMvxNavigationSerializer
    {
        public IMvxTextSerializer Serializer { get; } = new MvxViewModelRequestTextSerializer();
    }

    /// <summary>
    /// JSON text; a view model request is written with its view model type's assembly-qualified
    /// name and its two string dictionaries.
    /// </summary>
    public class MvxViewModelRequestTextSerializer : IMvxTextSerializer
    {
        public T DeserializeObject<T>(string inputText)
        {
            return (T)DeserializeObject(typeof(T), inputText);
        }

        public string SerializeObject(object toSerialise)
        {
            if (toSerialise is MvxViewModelRequest request)
            {
                return JsonSerializer.Serialize(new RequestText
                {
                    ViewModelType = request.ViewModelType?.AssemblyQualifiedName,
                    ParameterValues = request.ParameterValues,
                    PresentationValues = request.PresentationValues,
                });
            }
            return JsonSerializer.Serialize(toSerialise);
        }

        public object DeserializeObject(Type type, string inputText)
        {
            if (type == typeof(MvxViewModelRequest))
            {
                var text = JsonSerializer.Deserialize<RequestText>(inputText);
                return new MvxViewModelRequest
                {
                    ViewModelType = text.ViewModelType == null ? null : Type.GetType(text.ViewModelType, true),
                    ParameterValues = text.ParameterValues,
                    PresentationValues = text.PresentationValues,
                };
            }
            return JsonSerializer.Deserialize(inputText, type);
        }

        private sealed class RequestText
        {
            public string ViewModelType { get; set; }

            public IDictionary<string, string> ParameterValues { get; set; }

            public IDictionary<string, string> PresentationValues { get; set; }
        }
    }
}
