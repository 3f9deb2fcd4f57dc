/*
 * IDeEncoder that leaves data unchanged: SetKeys and SetMic do nothing, and Encrypt and Decrypt
 * return their input. GetAppBaseKey returns the first entry of AESDeEncoder's AppBaseKeys for
 * version 1, otherwise of AppBaseKeys_2.
 */
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto.Parameters;

namespace BLE.HI
{
    class PassthroughDeEncoder : IDeEncoder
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

        public byte[] GetAppBaseKey(int version, int index)
        {
            return version == 1 ? AESDeEncoder.AppBaseKeys[0] : AESDeEncoder.AppBaseKeys_2[0];
        }

        public IHIPlatformDebugHook DebugHook { get; set; }
    }
}
