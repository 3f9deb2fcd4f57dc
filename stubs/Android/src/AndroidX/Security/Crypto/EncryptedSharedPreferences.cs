// Stand-in for AndroidX.Security.Crypto (not served): EncryptedSharedPreferences, a preferences file kept encrypted.
using Android.Content;

namespace AndroidX.Security.Crypto
{
    /// <summary>
    /// The host keeps preferences in memory only, so nothing reaches a disk to be encrypted: the
    /// store is the application's preferences of that file name.
    /// </summary>
    public static class EncryptedSharedPreferences
    {
        public enum PrefKeyEncryptionScheme
        {
            Aes256Siv,
        }

        public enum PrefValueEncryptionScheme
        {
            Aes256Gcm,
        }

        public static ISharedPreferences Create(
            string fileName,
            string masterKeyAlias,
            Context context,
            PrefKeyEncryptionScheme prefKeyEncryptionScheme,
            PrefValueEncryptionScheme prefValueEncryptionScheme) =>
            context.GetSharedPreferences(fileName, FileCreationMode.Private);
    }
}
