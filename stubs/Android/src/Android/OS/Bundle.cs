// Stand-in for Mono.Android (not served): Android.OS.Bundle, a map of named values.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// Keys sit in a Dictionary, so a null key throws ArgumentNullException in this stub on
        /// every put, get, ContainsKey or Remove, unlike Android, whose Bundle accepts a null key.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            _values = new Dictionary<string, object>(other._values);
        }

        public bool IsEmpty => _values.Count == 0;

        public ICollection<string> KeySet() => _values.Keys;

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public void Remove(string key) => _values.Remove(key);

        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;

        public void PutLong(string key, long value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public void PutDouble(string key, double value) => _values[key] = value;

        public void PutFloat(string key, float value) => _values[key] = value;

        public void PutStringArray(string key, string[] value) => _values[key] = value;

        public void PutBundle(string key, Bundle value) => _values[key] = value;

        public void PutParcelable(string key, IParcelable value) => _values[key] = value;

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public string GetString(string key) => Get<string>(key, null);

        public string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public int GetInt(string key) => Get(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public long GetLong(string key) => Get(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

        public bool GetBoolean(string key) => Get(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        public double GetDouble(string key) => Get(key, 0d);

        public float GetFloat(string key) => Get(key, 0f);

        public string[] GetStringArray(string key) => Get<string[]>(key, null);

        public Bundle GetBundle(string key) => Get<Bundle>(key, null);

        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);

        /// <summary>
        /// As on Android, a value stored under another type reads as the default.
        /// </summary>
        private T Get<T>(string key, T defaultValue) =>
            _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }
}
