// Stand-in for Mono.Android (not served): Android.Security.Keystore.KeyGenParameterSpec, how a key is made.
namespace Android.Security.Keystore
{
    public sealed class KeyGenParameterSpec : Java.Lang.Object
    {
        internal KeyGenParameterSpec(string keystoreAlias)
        {
            KeystoreAlias = keystoreAlias;
        }

        public string KeystoreAlias { get; }
    }
}
