/*
 * Derives session keys for a passcode-trusted BLE link by chaining SHA-256 hashes into one 32-byte
 * common secret. UpdateChallenge seeds that secret from the device challenge and from an app base
 * key supplied by the encoder. SetPasscode, SetHIPublicKey and SetSharedAppKey each replace the
 * secret with the hash of itself and one more input, so the order of those calls changes the final
 * value. GenerateKeys then hashes the secret with three fixed labels into the app session, HI
 * session and shared app keys, and passes the first two to the encoder. GenerateAuth builds the
 * authentication message and appends the public key that SetHIPublicKey created.
 */
namespace CyveZo.App.HI {
    using System;
    using System.Text;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Digests;
    using Org.BouncyCastle.Crypto.Parameters;

    /// <summary>
    /// Key handler for P6 trusting passcode BLE security protocol
    /// </summary>
    internal class P6TrustKeyHandler
    {
        /// <summary>
        /// These label bytes are hashed with the common secret in GenerateKeys, so each label
        /// yields a different key from the same secret.
        /// </summary>
        private static readonly byte[] appSessionString = Encoding.UTF8.GetBytes("appsession");
        private static readonly byte[] hiSessionString = Encoding.UTF8.GetBytes("hisession ");
        private static readonly byte[] sharedAppKeyString = Encoding.UTF8.GetBytes("appSharedBaseKey");
        /// <summary>
        /// One digest is reused by every method, and each hash resets or finishes it before the
        /// next, so calls on one instance must not overlap.
        /// </summary>
        private readonly Sha256Digest shaDigest;

        private byte[] hikey;
        private readonly byte[] commonSecret;

        private readonly byte[] sharedAppKey;

        private readonly byte[] appSession;
        private readonly byte[] hiSession;

        /// <summary>
        /// Only SetHIPublicKey sets this; while it is null, GenerateAuth appends no key bytes.
        /// </summary>
        private byte[] publicDHKey;
        private byte[] dhkey;

        private readonly ushort version;
        private readonly ushort index;

        internal byte[] SharedAppKey
        {
            get { return this.sharedAppKey; }
        }

        internal P6TrustKeyHandler(ushort version, ushort index)
        {
            this.shaDigest = new Sha256Digest();
            // Every key buffer is sized to the SHA-256 output of 32 bytes because DoFinal fills it
            // whole.
            this.hikey = new byte[this.shaDigest.GetDigestSize()];
            this.commonSecret = new byte[this.shaDigest.GetDigestSize()];

            this.appSession = new byte[this.shaDigest.GetDigestSize()];
            this.hiSession = new byte[this.shaDigest.GetDigestSize()];

            this.sharedAppKey = new byte[this.shaDigest.GetDigestSize()];

            this.version = version;
            this.index = index;
        }

        /// <summary>
        /// Reads 36 bytes of the challenge. Bytes 0 to 19 are hashed with the app base key into
        /// hikey, and bytes 20 to 35 are hashed with hikey into a fresh common secret, so the
        /// challenge must be at least 36 bytes long.
        /// </summary>
        internal void UpdateChallenge(byte[] challenge, IDeEncoder coder)
        {
            byte[] appKey = coder.GetAppBaseKey(this.version, this.index);
            // Version 1 hashes the challenge before the key and other versions hash the key first,
            // so the same inputs give a different hikey.
            if (1 == this.version)
            {
                this.shaDigest.BlockUpdate(challenge, 0, 20);
                this.shaDigest.BlockUpdate(appKey, 0, appKey.Length);
            }
            else
            {
                this.shaDigest.BlockUpdate(appKey, 0, appKey.Length);
                this.shaDigest.BlockUpdate(challenge, 0, 20);
            }

            this.shaDigest.DoFinal(this.hikey, 0);

            // An optional debug hook may replace hikey before it is mixed into the common secret.
            if (coder.DebugHook != null)
            {
                this.hikey = coder.DebugHook.HIIDTransform(this.hikey);
            }

            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.hikey, 0, this.hikey.Length);
            this.shaDigest.BlockUpdate(challenge, 20, 16);
            this.shaDigest.DoFinal(this.commonSecret, 0);
        }

        /// <summary>
        /// Mixes SHA-256 of the HI id followed by the UTF-8 passcode into the common secret; a null
        /// passcode makes GetBytes throw.
        /// </summary>
        internal void SetPasscode(byte[] hiid, string passcode)
        {
            byte[] secretSoundHash = new byte[32];
            byte[] convertedPasscode = Encoding.UTF8.GetBytes(passcode);
            Sha256Digest digest = new Sha256Digest();
            digest.BlockUpdate(hiid, 0, hiid.Length);
            digest.BlockUpdate(convertedPasscode, 0, convertedPasscode.Length);
            digest.DoFinal(secretSoundHash, 0);

            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.commonSecret, 0, this.commonSecret.Length);
            this.shaDigest.BlockUpdate(secretSoundHash, 0, secretSoundHash.Length);
            // DoFinal writes into commonSecret itself, so the previous value is consumed and
            // overwritten.
            this.shaDigest.DoFinal(this.commonSecret, 0);
        }

        /// <summary>
        /// Creates a new key pair and derives the shared secret with the HI's public key. It keeps
        /// its own public key for GenerateAuth and folds the shared secret into the common secret.
        /// </summary>
        internal void SetHIPublicKey(byte[] publicKey)
        {
            var parameters = AESDeEncoder.GenerateParameters();
            var keys = AESDeEncoder.GenerateKeys(parameters);

            this.dhkey = AESDeEncoder.ComputeSharedSecret(publicKey, keys.Private, parameters);
            this.publicDHKey = AESDeEncoder.GetPublicKey(keys);

            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.commonSecret, 0, this.commonSecret.Length);
            this.shaDigest.BlockUpdate(this.dhkey, 0, this.dhkey.Length);
            this.shaDigest.DoFinal(this.commonSecret, 0);
        }

        /// <summary>
        /// Derives three 32-byte keys from the current common secret, so every mixing call must
        /// come before this one. The encoder gets the HI session key as its decrypt key and the app
        /// session key as its encrypt key, with counters reset.
        /// </summary>
        internal void GenerateKeys(IDeEncoder encoder)
        {
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.commonSecret, 0, this.commonSecret.Length);
            this.shaDigest.BlockUpdate(appSessionString, 0, appSessionString.Length);
            this.shaDigest.DoFinal(this.appSession, 0);

            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.commonSecret, 0, this.commonSecret.Length);
            this.shaDigest.BlockUpdate(hiSessionString, 0, hiSessionString.Length);
            this.shaDigest.DoFinal(this.hiSession, 0);

            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(this.commonSecret, 0, this.commonSecret.Length);
            this.shaDigest.BlockUpdate(sharedAppKeyString, 0, sharedAppKeyString.Length);
            this.shaDigest.DoFinal(this.sharedAppKey, 0);

            encoder.SetKeys(this.hiSession, this.appSession, true);
        }

        /// <summary>
        /// Only the first 16 bytes of the given key are folded in, so longer arrays are cut off and
        /// shorter ones fail.
        /// </summary>
        internal void SetSharedAppKey(byte[] sharedAppKey)
        {
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            this.shaDigest.BlockUpdate(sharedAppKey, 0, 16);
            this.shaDigest.DoFinal(commonSecret, 0);
        }

        /// <summary>
        /// The message is six header bytes, with appConnectType at offset 4 and sharedAppIndex at
        /// offset 5, then the encrypted phrase, then the public key without its first byte. With
        /// the passthrough encoder the phrase stays 12 bytes, so a 65-byte key gives 6 + 12 + 64 =
        /// 82 bytes, with the key in offsets 18 to 81.
        /// </summary>
        internal byte[] GenerateAuth(IDeEncoder encoder, byte appConnectType, byte sharedAppIndex = 0x00)
        {
            byte[] phrase = Encoding.UTF8.GetBytes("APP says hi ");
            byte[] encryptedPhrase = encoder.Encrypt(phrase);
            int publicKeyByteSize = (this.publicDHKey != null) ? this.publicDHKey.Length - 1 : 0;
            byte[] header = new byte[] { 0x00, 0x00, 0x04, 0x00, appConnectType, sharedAppIndex };

            var result = new byte[encryptedPhrase.Length + header.Length + publicKeyByteSize];
            Array.Copy(header, 0, result, 0, header.Length);
            Array.Copy(encryptedPhrase, 0, result, header.Length, encryptedPhrase.Length);
            if (this.publicDHKey != null)
            {
                Array.Copy(this.publicDHKey, 1, result, result.Length - publicKeyByteSize, publicKeyByteSize);
            }

            return result;
        }
    }
}
