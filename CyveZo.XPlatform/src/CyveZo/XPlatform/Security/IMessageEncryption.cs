namespace CyveZo.XPlatform.Security
{
    /// <summary>
    /// Encrypts outgoing and decrypts incoming messages of one link, in the order they are sent.
    /// </summary>
    public interface IMessageEncryption
    {
        byte[] Encrypt(byte[] data);

        /// <summary>
        /// Throws <see cref="MicValidationException"/> when the message integrity check fails.
        /// </summary>
        byte[] Decrypt(byte[] data);
    }
}
