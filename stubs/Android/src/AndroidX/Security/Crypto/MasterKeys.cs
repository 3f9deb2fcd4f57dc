// Stand-in for AndroidX.Security.Crypto (not served): MasterKeys, the key that guards encrypted preferences.
using Android.Security.Keystore;

namespace AndroidX.Security.Crypto
{
    public static class MasterKeys
    {
        public static KeyGenParameterSpec Aes256GcmSpec { get; } = new KeyGenParameterSpec("master_key_aes256_gcm");

        /// <summary>
        /// The host has no keystore; the key is known by its alias alone.
        /// </summary>
        public static string GetOrCreate(KeyGenParameterSpec keyGenParameterSpec) => keyGenParameterSpec.KeystoreAlias;
    }
}
