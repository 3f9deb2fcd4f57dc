// Stand-in for Mono.Android (not served): Android.Content.ISharedPreferencesEditor, a batch of changes.
namespace Android.Content
{
    /// <summary>
    /// Changes reach the store together on Apply or Commit; a null string removes the key.
    /// </summary>
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        void Apply();

        bool Commit();
    }
}
