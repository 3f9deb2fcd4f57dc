// Stand-in for Mono.Android (not served): the host's store behind Android.Content.ISharedPreferences.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// With a file, the values are read from it when made and written to it on each commit, as
    /// Android's shared_prefs/NAME.xml: &lt;map&gt; of string, int, long and boolean entries.
    /// </summary>
    internal sealed class SharedPreferencesImpl : ISharedPreferences
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly string _file;

        public SharedPreferencesImpl(string file)
        {
            _file = file;
            // A null file keeps the values in memory only; Android's preferences always have a
            // file behind them.
            if (file == null || !File.Exists(file))
            {
                return;
            }

            foreach (var entry in XDocument.Load(file).Root.Elements())
            {
                var value = (string)entry.Attribute("value");
                // Elements other than int, long and boolean, such as Android's float and set
                // entries, come in here as their text, as strings.
                _values[(string)entry.Attribute("name")] = entry.Name.LocalName switch
                {
                    "int" => int.Parse(value, CultureInfo.InvariantCulture),
                    "long" => long.Parse(value, CultureInfo.InvariantCulture),
                    "boolean" => bool.Parse(value),
                    _ => entry.Value,
                };
            }
        }

        private void Save()
        {
            if (_file == null)
            {
                return;
            }

            var map = new XElement("map", _values.Select(v => v.Value is string text
                ? new XElement("string", new XAttribute("name", v.Key), text)
                : new XElement(v.Value is int ? "int" : v.Value is long ? "long" : "boolean", new XAttribute("name", v.Key),
                    new XAttribute("value", v.Value is bool flag ? (flag ? "true" : "false") : ((System.IFormattable)v.Value).ToString(null, CultureInfo.InvariantCulture)))));
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            // Writes straight over the file; Android first keeps a backup file, so a failed write
            // there leaves the old values readable.
            new XDocument(map).Save(_file);
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? (T)value : defValue;
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferencesImpl _preferences;

            /// <summary>
            /// The last change per key; null stands for a removal.
            /// </summary>
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferencesImpl preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            /// <summary>
            /// Writes the file before returning, unlike Android's Apply, which changes memory at
            /// once and writes in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_preferences._values)
                {
                    foreach (var change in _changes)
                    {
                        if (change.Value == null)
                        {
                            _preferences._values.Remove(change.Key);
                        }
                        else
                        {
                            _preferences._values[change.Key] = change.Value;
                        }
                    }

                    _preferences.Save();
                }

                _changes.Clear();
                // Always true here; Android's Commit gives false when the write fails, where here
                // the exception escapes.
                return true;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }
        }
    }
}
