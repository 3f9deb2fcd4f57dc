/*
 * Wraps a message encryptor for one connection and supplies the ECDH helpers used to produce key
 * material for it. The constructor hands four 16-byte buffers (encryption key and counter,
 * decryption key and counter) to the factory-created encryptor, and SetKeys later fills those same
 * arrays in place rather than replacing them. Static helpers build secp256r1 domain parameters,
 * generate key pairs, export a public key and compute a shared secret from a peer's raw point.
 * Encrypt and Decrypt delegate to the encryptor and, when a DebugHook is set, report each
 * plaintext and ciphertext pair to it.
 */
using System;
using System.Runtime.CompilerServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.Security;

namespace BLE.HI
{
    public class AESDeEncoder : IDeEncoder
    {
        private readonly IMessageEncryption _dataEncryptor;
        private static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<AESDeEncoder>();

        /// <summary>
        /// Fallback base key that GetAppBaseKey picks for version 1 when the constructor received
        /// no key.
        /// </summary>
        internal static readonly byte[][] AppBaseKeys = new[] {
                new byte[]
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00
                }
            };

        /// <summary>
        /// Fallback base key that GetAppBaseKey picks for any version other than 1.
        /// </summary>
        internal static readonly byte[][] AppBaseKeys_2 = new[] {
                    new byte[]
                    {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00}
            };

        /// <summary>
        /// These arrays are readonly and are the ones passed to the encryptor; SetKeys copies into
        /// them and never swaps them.
        /// </summary>
        private readonly byte[] _decryptionKey = new byte[16];
        private readonly byte[] _decryptionCounter = new byte[16];
        private readonly byte[] _encryptionKey = new byte[16];
        private readonly byte[] _encryptionCounter = new byte[16];
        private readonly AuthEncryptionFactory _authEncryptionFactory = new AuthEncryptionFactory();
        private byte[] baseKey;
        private const string ECDHCurveType = "secp256r1";

        public AESDeEncoder(byte[] key, bool useMic)
        {
            LoggerBase debugLogger = null;
            this.baseKey = key;
            // The encryptor is created once, here, from the buffers above.
            _dataEncryptor = _authEncryptionFactory.CreateEncryptionInstance(
                _encryptionKey,
                _encryptionCounter,
                _decryptionKey,
                _decryptionCounter, !useMic,
                debugLogger);
        }

        /// <summary>
        /// A key given to the constructor wins for every version and index; only when it is null is
        /// a table entry chosen and offered to DebugHook, which may replace it. The index is used
        /// only by the hook.
        /// </summary>
        public byte[] GetAppBaseKey(int version, int index)
        {
            var appKey = this.baseKey;

            if (appKey == null)
            {
                appKey = version == 1 ? AppBaseKeys[0] : AppBaseKeys_2[0];

                if (DebugHook != null)
                {
                    appKey = DebugHook.AppKey(version, index, appKey);
                }
            }

            return appKey;
        }

        public IHIPlatformDebugHook DebugHook { get; set; } = null;

        private class MicLogger : LoggerBase
        {
            public MicLogger(LogLevel logLevel) : base(logLevel)
            {
            }

            public override void WriteLog(LogLevel logLevel, string message)
            {
                logger.Trace(message);
            }

            public override void WriteLog(LogLevel logLevel, Exception ex, string message)
            {
                logger.Trace(ex, message);
            }
        }

        public static ECDomainParameters GenerateParameters()
        {
            var ecNamedCurveSpec = SecNamedCurves.GetByName(ECDHCurveType);
            var parameters = new ECDomainParameters(
                ecNamedCurveSpec.Curve,
                ecNamedCurveSpec.G,
                ecNamedCurveSpec.N,
                ecNamedCurveSpec.H,
                ecNamedCurveSpec.GetSeed());
            return parameters;
        }

        public static byte[] GetPublicKey(AsymmetricCipherKeyPair keyPair)
        {
            var publicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public);
            // Returns the bit-string contents of the encoded public key, not the whole DER
            // SubjectPublicKeyInfo structure.
            return publicKeyInfo.PublicKeyData.GetBytes();
        }

        public static AsymmetricCipherKeyPair GenerateKeys(ECDomainParameters parameters)
        {
            var gen = GeneratorUtilities.GetKeyPairGenerator("ECDH");
            var keygenParams = new ECKeyGenerationParameters(
                parameters,
                new SecureRandom());
            gen.Init(keygenParams);
            return gen.GenerateKeyPair();
        }

        /// <summary>
        /// key must hold the peer's point coordinates without a prefix; 0x04 is prepended to form
        /// an uncompressed point, e.g. 64 bytes become a 65-byte encoding. The result is the agreed
        /// value as unsigned big-endian bytes, and because leading zero bytes are dropped it can be
        /// shorter than the coordinate size.
        /// </summary>
        public static byte[] ComputeSharedSecret(byte[] key, AsymmetricKeyParameter bPrivateKey, ECDomainParameters internalParameters)
        {
            // Create public key from pi from byte arrays
            var encodedRemotePartPublicKey = new byte[key.Length + 1];
            encodedRemotePartPublicKey[0] = 0x04;
            Array.Copy(key, 0, encodedRemotePartPublicKey, 1, key.Length);
            var partyAPublicKey = new ECPublicKeyParameters(internalParameters.Curve.DecodePoint(encodedRemotePartPublicKey), internalParameters);

            // Create shared secret K from bPrivateKey and partyAPublicKey
            var aKeyAgree = AgreementUtilities.GetBasicAgreement("ECDH");
            aKeyAgree.Init(bPrivateKey);

            var computeSharedSecret = aKeyAgree.CalculateAgreement(partyAPublicKey).ToByteArrayUnsigned();
            return computeSharedSecret;
        }

        /// <summary>
        /// Each key array must hold at least 32 bytes: bytes 0 to 15 are the AES key and bytes 16
        /// to 31 the counter. With resetCounters the counter keeps its first 12 bytes and its last
        /// four become 00 00 00 01, so a counter ending AA BB CC DD ends 00 00 00 01.
        /// </summary>
        public void SetKeys(byte[] decryptKey, byte[] encryptKey, bool resetCounters = true)
        {
            Array.Copy(encryptKey, 0, _encryptionKey, 0, 16);
            Array.Copy(encryptKey, 16, _encryptionCounter, 0, 16);

            if (resetCounters)
            {
                _encryptionCounter[12] = 0;
                _encryptionCounter[13] = 0;
                _encryptionCounter[14] = 0;
                _encryptionCounter[15] = 0x01;
            }

            Array.Copy(decryptKey, 0, _decryptionKey, 0, 16);
            Array.Copy(decryptKey, 16, _decryptionCounter, 0, 16);
            if (resetCounters)
            {
                _decryptionCounter[12] = 0;
                _decryptionCounter[13] = 0;
                _decryptionCounter[14] = 0;
                _decryptionCounter[15] = 0x01;
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            // The plaintext is copied before the call so the hook receives the input as passed in;
            // no copy is made without a hook.
            var plain = DebugHook != null ? (byte[])data.Clone() : null;
            var cipher = _dataEncryptor.Encrypt(data);

            DebugHook?.Encrypt(plain, cipher);

            return cipher;
        }

        public byte[] Decrypt(byte[] data)
        {
            // Same pattern as Encrypt: the ciphertext is copied only when a hook will receive it.
            var cipher = DebugHook != null ? (byte[])data.Clone() : null;
            var plain = _dataEncryptor.Decrypt(data);

            DebugHook?.Decrypt(cipher, plain);

            return plain;
        }
    }
}
