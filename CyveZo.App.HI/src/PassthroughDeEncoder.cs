/*
 * Implements the encoder contract without encryption: the key and MIC setters do nothing, and
 * Encrypt and Decrypt return the array they were given.
 */
namespace CyveZo.App.HI
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Passthrough decoder for non-encrypted connections
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class PassthroughDeEncoder : IDeEncoder
    {
        public void SetKeys(byte[] decryptKey, byte[] encryptKey, bool resetCounters)
        {
        }

        public void SetMic(byte[] mic)
        {
        }

        public byte[] Encrypt(byte[] data)
        {
            return data;
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }

        /// <summary>
        /// Returns the first entry of the first base key table for version 1 and of the second
        /// table for any other version; index is ignored.
        /// </summary>
        public byte[] GetAppBaseKey(int version, int index)
        {
            if (version == 1)
                return AESDeEncoder.AppBaseKeys[0];
            else
                return AESDeEncoder.AppBaseKeys_2[0];
        }

        public IHIPlatformDebugHook DebugHook { get; set; }
    }
}
