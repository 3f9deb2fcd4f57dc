/*
 * Derives session keys by folding inputs into a running SHA-256 common secret. UpdateChallenge
 * must run first, as it sets the secret that every later step hashes. SetPasscode, SetHIPublicKey
 * and SetSharedAppKey each replace the secret with the hash of the secret and a new input.
 * GenerateKeys hashes the secret with three fixed labels and hands two results to the encoder, and
 * GenerateAuth builds the auth message, which carries a public key only after SetHIPublicKey. One
 * digest object is reused and reset between hashes.
 */
using System;

using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace BLE.HI
{
    class P6TrustKeyHandler
    {
        /// <summary>
        /// Labels hashed after the secret; their exact bytes, including the trailing space in the
        /// second, fix the derived keys.
        /// </summary>
        static readonly byte[] appSessionString = System.Text.Encoding.UTF8.GetBytes("appsession");
        static readonly byte[] hiSessionString = System.Text.Encoding.UTF8.GetBytes("hisession ");
        static readonly byte[] sharedAppKeyString = System.Text.Encoding.UTF8.GetBytes("appSharedBaseKey");

        Sha256Digest shaDigest;

        byte[] hikey;
        byte[] commonSecret;
        byte[] sharedAppKey;

        byte[] appSession;
        byte[] hiSession;

        byte[] publicDHKey;
        byte[] dhkey;

        ushort version;
        ushort index;

        internal byte[] SharedAppKey { get { return sharedAppKey; } }

        internal P6TrustKeyHandler(ushort version, ushort index)
        {
            this.shaDigest = new Sha256Digest();
            this.hikey = new byte[this.shaDigest.GetDigestSize()];
            commonSecret = new byte[this.shaDigest.GetDigestSize()];
            appSession = new byte[this.shaDigest.GetDigestSize()];
            hiSession = new byte[this.shaDigest.GetDigestSize()];
            sharedAppKey = new byte[this.shaDigest.GetDigestSize()];
            this.version = version;
            this.index = index;
        }

        /// <summary>
        /// The challenge needs at least 36 bytes. Its first 20 are hashed with the app base key to
        /// give hikey, with the base key last for version 1 and first otherwise. hikey plus
        /// challenge bytes 20 to 35 then give the common secret.
        /// </summary>
        internal void UpdateChallenge (byte[] challenge, IDeEncoder coder)
        {
            byte[] BaseKey = coder.GetAppBaseKey(version, index);
            if (version == 1)
            {
                this.shaDigest.BlockUpdate(challenge, 0, 20);
                this.shaDigest.BlockUpdate(BaseKey, 0, BaseKey.Length);
            }
            else
            {
                this.shaDigest.BlockUpdate(BaseKey, 0, BaseKey.Length);
                this.shaDigest.BlockUpdate(challenge, 0, 20);
            }
            this.shaDigest.DoFinal(hikey, 0);
            // When a debug hook is set, it may replace hikey before the secret is derived.
            if (coder.DebugHook != null)
                hikey = coder.DebugHook.HIIDTransform(hikey);
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(hikey, 0, hikey.Length);
            this.shaDigest.BlockUpdate(challenge, 20, 16);
            this.shaDigest.DoFinal(commonSecret, 0);
        }

        /// <summary>
        /// The passcode is first bound to hiid in its own digest, and that 32-byte hash is mixed
        /// into the secret.
        /// </summary>
        internal void SetPasscode(byte[] hiid, string passcode)
        {
            byte[] hash = new byte[32];
            byte[] passcodeBytes = System.Text.Encoding.UTF8.GetBytes(passcode);
            Sha256Digest digest = new Sha256Digest();
            digest.BlockUpdate(hiid, 0, hiid.Length);
            digest.BlockUpdate(passcodeBytes, 0, passcodeBytes.Length);
            digest.DoFinal(hash, 0);

            shaDigest.Reset();
            shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            shaDigest.BlockUpdate(hash, 0, hash.Length);
            shaDigest.DoFinal(commonSecret, 0);
        }

        /// <summary>
        /// A fresh key pair is generated on each call. The shared secret goes into the common
        /// secret, and the local public key is kept for GenerateAuth.
        /// </summary>
        internal void SetHIPublicKey (byte[] publicKey)
        {
            ECDomainParameters dhparams = AESDeEncoder.GenerateParameters();
            AsymmetricCipherKeyPair dhkeypair = AESDeEncoder.GenerateKeys(dhparams);
            dhkey = AESDeEncoder.ComputeSharedSecret(publicKey, dhkeypair.Private, dhparams);
            publicDHKey = AESDeEncoder.GetPublicKey(dhkeypair);
            shaDigest.Reset();
            shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);	
            shaDigest.BlockUpdate(dhkey, 0, dhkey.Length);
            shaDigest.DoFinal(commonSecret, 0);
        }

        /// <summary>
        /// Hashes the secret once with each label. The HI session becomes the encoder's decrypt key
        /// and the app session its encrypt key, with counters reset.
        /// </summary>
        internal void GenerateKeys(IDeEncoder encoder)
        {
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            this.shaDigest.BlockUpdate(appSessionString, 0, appSessionString.Length);
            this.shaDigest.DoFinal(appSession, 0);
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            this.shaDigest.BlockUpdate(hiSessionString, 0, hiSessionString.Length);
            this.shaDigest.DoFinal(hiSession, 0);
            this.shaDigest.Reset();
            this.shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            this.shaDigest.BlockUpdate(sharedAppKeyString, 0, sharedAppKeyString.Length);
            this.shaDigest.DoFinal(sharedAppKey, 0);
            encoder.SetKeys(hiSession, appSession, true);
        }

        /// <summary>
        /// Uses only the first 16 bytes of the argument, which must be at least that long; the
        /// SharedAppKey field is left unchanged.
        /// </summary>
        internal void SetSharedAppKey(byte[] sharedAppKey)
        {
            shaDigest.Reset();
            shaDigest.BlockUpdate(commonSecret, 0, commonSecret.Length);
            shaDigest.BlockUpdate(sharedAppKey, 0, 16);
            shaDigest.DoFinal(commonSecret, 0);
        }

        /// <summary>
        /// Layout is six header bytes {0, 0, 4, 0, connect type, shared-app index}, then the
        /// encrypted greeting, then the public key without its first byte. With
        /// PassthroughDeEncoder the 12-byte greeting stays 12 bytes, so a 65-byte key gives 6 + 12
        /// + 64 = 82 bytes.
        /// </summary>
        internal byte[] GenerateAuth(IDeEncoder encoder, byte appConnectType, byte sharedAppIndex = 0)
        {
            byte[] dhp1 = encoder.Encrypt(System.Text.Encoding.UTF8.GetBytes("APP says hi "));
            int dhlen = publicDHKey != null ? publicDHKey.Length - 1 : 0;
            byte[] dhp2 = { 0, 0, 4, 0, appConnectType, sharedAppIndex };
            byte[] dhp = new byte[dhp1.Length + dhp2.Length + dhlen];
            Array.Copy(dhp2, 0, dhp, 0, dhp2.Length);
            Array.Copy(dhp1, 0, dhp, dhp2.Length, dhp1.Length);
            if (publicDHKey != null)
                Array.Copy(publicDHKey, 1, dhp, dhp.Length - dhlen, dhlen);
            return dhp;
        }
    }
}
