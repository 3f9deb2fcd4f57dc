using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    /// <summary>
    /// Builds the link cipher over key and counter arrays that the caller owns: the cipher reads
    /// them at every message, so keys set into them later take effect, and it advances the
    /// counters in place.
    /// </summary>
    public class AuthEncryptionFactory
    {
        public IMessageEncryption CreateEncryptionInstance(byte[] encryptionKey, byte[] encryptionCounter,
            byte[] decryptionKey, byte[] decryptionCounter, bool micDisabled, LoggerBase debugLogger)
        {
            return new CounterModeEncryption(encryptionKey, encryptionCounter, decryptionKey, decryptionCounter,
                !micDisabled, debugLogger);
        }
    }
}
