// Stand-in for Mono.Android (not served): Android.Content.ISharedPreferences, a named store of typed values.
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// Reading a key stored under another type throws InvalidCastException.
    /// </summary>
    public interface ISharedPreferences
    {
        /// <summary>
        /// A copy of every entry; changing the store later does not change it.
        /// </summary>
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }
}
