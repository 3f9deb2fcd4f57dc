using System;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.Wearables
{
    /// <summary>
    /// A message to or from the watch: values under the raw strings of their model keys. An array
    /// of entries is a model whose keys are the positions "0", "1", …
    /// </summary>
    public class Message
    {
        public Message()
            : this(new Dictionary<string, object>())
        {
        }

        public Message(Dictionary<string, object> content)
        {
            Content = content;
        }

        public Dictionary<string, object> Content { get; }

        public IEnumerable<string> RawKeys => Content.Keys.ToList();

        /// <summary>
        /// The keys of the message that are model keys; other raw keys are left out.
        /// </summary>
        public IEnumerable<ModelKey> Keys => RawKeys.Select(ModelKey.MapRaw).Where(key => key != null).ToList();

        public void AddInt(ModelKey key, int value)
        {
            Content[key.RawValue] = value;
        }

        public void AddBool(ModelKey key, bool value)
        {
            Content[key.RawValue] = value;
        }

        public void AddModel(ModelKey key, Dictionary<string, object> model)
        {
            Content[key.RawValue] = model;
        }

        /// <summary>
        /// Adds the other message's values; models under the same key are merged, so partial
        /// messages for different entries of one array end up side by side.
        /// </summary>
        public void Append(Message message)
        {
            Merge(Content, message.Content);
        }

        public int GetInt(ModelKey key) => Convert.ToInt32(Content[key.RawValue]);

        public bool GetBool(ModelKey key) => Convert.ToBoolean(Content[key.RawValue]);

        public Message GetMessage(ModelKey key) => GetMessage(key.RawValue);

        public Message GetMessage(string rawKey) => new Message((Dictionary<string, object>)Content[rawKey]);

        private static void Merge(Dictionary<string, object> target, Dictionary<string, object> source)
        {
            foreach (var entry in source)
            {
                if (target.TryGetValue(entry.Key, out object existing)
                    && existing is Dictionary<string, object> existingModel
                    && entry.Value is Dictionary<string, object> model)
                {
                    Merge(existingModel, model);
                }
                else
                {
                    target[entry.Key] = entry.Value;
                }
            }
        }
    }

    /// <summary>
    /// Whether a message holds the whole model or only the values that changed.
    /// </summary>
    public enum MessageType
    {
        CompleteModel,
        PartialModel
    }
}
