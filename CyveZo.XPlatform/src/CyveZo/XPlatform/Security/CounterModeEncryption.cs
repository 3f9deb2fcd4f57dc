/*
 * Encrypts and decrypts one link's messages with AES in counter mode, optionally adding a
 * four-byte integrity tag. Encrypt and Decrypt each run under one lock, so the counter arrays they
 * advance in place never handle two messages at once. Transform produces the keystream and moves
 * the counter. Mic computes the tag from the counter block as it stood before the message.
 */
using System;
using System.Security.Cryptography;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    /// <summary>
    /// AES-128 in counter mode. Each message takes one keystream block per 16 bytes, starting at
    /// the current counter block; the last four bytes of the block count up big-endian. With the
    /// integrity check on, a 4-byte MIC follows the ciphertext: the first bytes of a CBC-MAC over
    /// the message's first counter block and the plaintext.
    /// </summary>
    internal class CounterModeEncryption : IMessageEncryption
    {
        internal const int MicLength = 4;
        private const int BlockSize = 16;

        private readonly byte[] _encryptionKey;
        private readonly byte[] _encryptionCounter;
        private readonly byte[] _decryptionKey;
        private readonly byte[] _decryptionCounter;
        private readonly bool _useMic;
        private readonly LoggerBase _logger;
        private readonly object _sync = new object();

        public CounterModeEncryption(byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey,
            byte[] decryptionCounter, bool useMic, LoggerBase logger)
        {
            _encryptionKey = encryptionKey;
            _encryptionCounter = encryptionCounter;
            _decryptionKey = decryptionKey;
            _decryptionCounter = decryptionCounter;
            _useMic = useMic;
            _logger = logger;
        }

        public byte[] Encrypt(byte[] data)
        {
            lock (_sync)
            {
                // Transform advances the live counter, so the starting block is copied first for
                // the MIC.
                byte[] start = (byte[])_encryptionCounter.Clone();
                byte[] cipher = Transform(_encryptionKey, _encryptionCounter, data);
                if (!_useMic)
                {
                    return cipher;
                }
                byte[] result = new byte[cipher.Length + MicLength];
                cipher.CopyTo(result, 0);
                // Only the first 4 of the 16 MAC bytes are appended; for example, 20 plaintext
                // bytes give 24 output bytes.
                Array.Copy(Mic(_encryptionKey, start, data), 0, result, cipher.Length, MicLength);
                return result;
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            lock (_sync)
            {
                if (!_useMic)
                {
                    return Transform(_decryptionKey, _decryptionCounter, data);
                }
                // Shorter data cannot hold a tag; exactly four bytes decrypts to an empty message.
                if (data.Length < MicLength)
                {
                    throw new MicValidationException("Message shorter than its MIC");
                }
                // Transform moves start, while Mic uses the untouched _decryptionCounter, so the
                // live counter moves only once the tag has matched.
                byte[] start = (byte[])_decryptionCounter.Clone();
                byte[] cipher = new byte[data.Length - MicLength];
                Array.Copy(data, cipher, cipher.Length);
                byte[] plain = Transform(_decryptionKey, start, cipher);
                byte[] mic = Mic(_decryptionKey, _decryptionCounter, plain);
                for (int i = 0; i < MicLength; i++)
                {
                    if (mic[i] != data[cipher.Length + i])
                    {
                        _logger?.Log(LogLevel.Debug, "MIC mismatch");
                        // The counter stays where it was, so the next message still decrypts.
                        throw new MicValidationException("MIC validation failed");
                    }
                }
                // On success, the counter takes the value advanced past this message's blocks.
                start.CopyTo(_decryptionCounter, 0);
                return plain;
            }
        }

        /// <summary>
        /// XORs the data with the keystream and leaves the counter after the last block used.
        /// </summary>
        private static byte[] Transform(byte[] key, byte[] counter, byte[] data)
        {
            byte[] result = new byte[data.Length];
            using (var aes = CreateAes(key))
            {
                // Uses one keystream block per 16 data bytes, rounded up. For example, 20 bytes
                // use two blocks (the second only for 4 bytes) and move the counter on by 2. Empty
                // data uses no block and leaves the counter as it is.
                for (int offset = 0; offset < data.Length; offset += BlockSize)
                {
                    // With PaddingMode.None, the counter must be exactly one 16-byte block.
                    byte[] keystream = aes.EncryptEcb(counter, PaddingMode.None);
                    for (int i = 0; i < BlockSize && offset + i < data.Length; i++)
                    {
                        result[offset + i] = (byte)(data[offset + i] ^ keystream[i]);
                    }
                    Increment(counter);
                }
            }
            return result;
        }

        private static byte[] Mic(byte[] key, byte[] counter, byte[] plain)
        {
            using (var aes = CreateAes(key))
            {
                // The MAC starts as the encrypted counter block, so an empty message still gets a
                // tag.
                byte[] mac = aes.EncryptEcb(counter, PaddingMode.None);
                for (int offset = 0; offset < plain.Length; offset += BlockSize)
                {
                    // A short last chunk is XORed only over its own bytes, which works like
                    // padding it with zeros.
                    for (int i = 0; i < BlockSize && offset + i < plain.Length; i++)
                    {
                        mac[i] ^= plain[offset + i];
                    }
                    mac = aes.EncryptEcb(mac, PaddingMode.None);
                }
                return mac;
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            var aes = Aes.Create();
            // The key's length selects the AES size; a length AES does not accept makes this
            // setter throw.
            aes.Key = key;
            return aes;
        }

        private static void Increment(byte[] counter)
        {
            // Only the last four bytes count up. For example, ..00 00 00 FF becomes ..00 00 01 00,
            // and FF FF FF FF wraps to zeros without carrying into the earlier bytes.
            for (int i = counter.Length - 1; i >= counter.Length - 4; i--)
            {
                if (++counter[i] != 0)
                {
                    break;
                }
            }
        }
    }
}
