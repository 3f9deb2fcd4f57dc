// Stand-in for a hearing instrument (a device): its side of the trusted bond with a phone app, and the link cipher of a session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace HearingInstruments
{
    /// <summary>
    /// An app proves it holds the base key of the instrument's app key index: each attempt
    /// answers the challenge last read (instrument id, a fresh nonce, Bluetooth address) with an
    /// auth message, <c>00 00 04 00 type index</c>, the greeting encrypted under the keys derived
    /// from the challenge, and for a boot bond its P-256 public key. A boot bond (type 1) is
    /// agreed by key agreement and then waits for the instrument's restart; a finalize (type 2)
    /// after it stores the bond's shared key under a new app index; a session (type 4) uses a
    /// stored one. A session's cipher is AES-128 in counter mode, one key each way.
    /// </summary>
    internal sealed class TrustedLink
    {
        public const ushort Version = 2;
        public const ushort AppKeyIndex = 0;
        public const byte BootBond = 1;

        private const byte Boot = 1, Finalize = 2, Session = 4;
        private const byte AuthNotStarted = 0x01, InputLength = 0x06, DecryptError = 0x0B, TypeNotSupported = 0x0F, SharedIndexNotSupported = 0x14, WaitsForReboot = 0x15;

        /// <summary>
        /// The base key of app key index 0, which the phone app holds too (its factory key is
        /// unset, so it uses this one).
        /// </summary>
        private static readonly byte[] AppBaseKey = new byte[32];
        private static readonly ECDomainParameters Curve = Domain(SecNamedCurves.GetByName("secp256r1"));

        private readonly SecureRandom _random = new SecureRandom();
        private readonly AsymmetricCipherKeyPair _key;
        private readonly byte[] _hiid;
        private readonly byte[] _address;
        private readonly Dictionary<byte, byte[]> _apps = new Dictionary<byte, byte[]>();
        private byte[] _nonce = new byte[16];
        private byte[] _pendingBond;
        private byte _lastIndex;
        private CounterCipher _fromApp;
        private CounterCipher _toApp;

        public TrustedLink(byte[] hiid, byte[] address)
        {
            _hiid = hiid;
            _address = address;
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Curve, _random));
            _key = generator.GenerateKeyPair();
            NewChallenge();
        }

        /// <summary>
        /// X and Y of the instrument's P-256 key, 32 bytes each.
        /// </summary>
        public byte[] PublicKey => ((ECPublicKeyParameters)_key.Public).Q.Normalize().GetEncoded(false).Skip(1).ToArray();

        /// <summary>
        /// Instrument id (20 bytes), nonce (16), Bluetooth address (6, least significant first).
        /// </summary>
        public byte[] Challenge => _hiid.Concat(_nonce).Concat(_address).ToArray();

        public bool InSession => _toApp != null;

        public IReadOnlyCollection<byte> AppIndexes => _apps.Keys;

        /// <summary>
        /// A new link starts without a session and with a new challenge.
        /// </summary>
        public void NewLink()
        {
            _fromApp = _toApp = null;
            NewChallenge();
        }

        public void Forget()
        {
            _apps.Clear();
            _pendingBond = null;
        }

        /// <summary>
        /// The bonds by app index, kept through a restart.
        /// </summary>
        public void KeepIn(Held held)
        {
            held.Bonds = new Dictionary<byte, byte[]>(_apps);
            held.LastBond = _lastIndex;
        }

        public void TakeFrom(Held held)
        {
            foreach (var bond in held.Bonds)
            {
                _apps[bond.Key] = bond.Value;
            }
            _lastIndex = held.LastBond;
        }

        public byte[] Decrypt(byte[] data) => _fromApp.Apply(data);

        public byte[] Encrypt(byte[] data) => _toApp.Apply(data);

        /// <summary>
        /// The reply to an auth message: <c>01 status</c>, and on success the app index and
        /// "HI says hi" encrypted for the app. restart: a boot bond waits for the restart.
        /// </summary>
        public byte[] Authenticate(byte[] message, out bool restart)
        {
            restart = false;
            var challenge = Challenge;
            NewLink();
            if (message.Length < 18)
            {
                return Reply(InputLength);
            }
            byte type = message[4], index = message[5];
            byte[] secret;
            switch (type)
            {
                case Boot:
                    if (message.Length < 18 + 64)
                    {
                        return Reply(InputLength);
                    }
                    secret = Agree(message.Skip(18).Take(64).ToArray());
                    break;
                case Finalize:
                    if (_pendingBond == null)
                    {
                        return Reply(AuthNotStarted);
                    }
                    secret = _pendingBond.Take(16).ToArray();
                    break;
                case Session:
                    if (!_apps.TryGetValue(index, out var shared))
                    {
                        return Reply(SharedIndexNotSupported);
                    }
                    secret = shared.Take(16).ToArray();
                    break;
                default:
                    return Reply(TypeNotSupported);
            }
            var hikey = Sha(AppBaseKey, challenge.Take(20).ToArray());
            var common = Sha(Sha(hikey, challenge.Skip(20).Take(16).ToArray()), secret);
            var fromApp = new CounterCipher(Sha(common, Encoding.UTF8.GetBytes("appsession")));
            var toApp = new CounterCipher(Sha(common, Encoding.UTF8.GetBytes("hisession ")));
            if (Encoding.UTF8.GetString(fromApp.Apply(message.Skip(6).Take(12).ToArray())) != "APP says hi ")
            {
                return Reply(DecryptError);
            }
            switch (type)
            {
                case Boot:
                    _pendingBond = Sha(common, Encoding.UTF8.GetBytes("appSharedBaseKey"));
                    restart = true;
                    return Reply(WaitsForReboot);
                case Finalize:
                    index = ++_lastIndex;
                    _apps[index] = _pendingBond;
                    _pendingBond = null;
                    break;
            }
            _fromApp = fromApp;
            _toApp = toApp;
            return new byte[] { 1, 0 }.Concat(Encrypt(new[] { index }.Concat(Encoding.UTF8.GetBytes("HI says hi")).ToArray())).ToArray();
        }

        private static ECDomainParameters Domain(Org.BouncyCastle.Asn1.X9.X9ECParameters curve) =>
            new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H, curve.GetSeed());

        private static byte[] Reply(byte status) => new byte[] { 1, status };

        private void NewChallenge()
        {
            _nonce = new byte[16];
            _random.NextBytes(_nonce);
        }

        /// <summary>
        /// The X coordinate of the shared point, without leading zero bytes.
        /// </summary>
        private byte[] Agree(byte[] appKey)
        {
            var point = Curve.Curve.DecodePoint(new byte[] { 4 }.Concat(appKey).ToArray());
            var agreement = new ECDHBasicAgreement();
            agreement.Init(_key.Private);
            return agreement.CalculateAgreement(new ECPublicKeyParameters(point, Curve)).ToByteArrayUnsigned();
        }

        private static byte[] Sha(byte[] first, byte[] second)
        {
            var digest = new Sha256Digest();
            digest.BlockUpdate(first, 0, first.Length);
            digest.BlockUpdate(second, 0, second.Length);
            var hash = new byte[32];
            digest.DoFinal(hash, 0);
            return hash;
        }

        /// <summary>
        /// AES-128 in counter mode over the key's first 16 bytes; the counter starts as the
        /// key's next 12 bytes and 00000001 and goes up by one (big-endian, last four bytes) per
        /// block, a message's last part block included.
        /// </summary>
        private sealed class CounterCipher
        {
            private readonly AesEngine _aes = new AesEngine();
            private readonly byte[] _counter = new byte[16];

            public CounterCipher(byte[] key)
            {
                _aes.Init(true, new KeyParameter(key, 0, 16));
                Array.Copy(key, 16, _counter, 0, 12);
                _counter[15] = 1;
            }

            public byte[] Apply(byte[] data)
            {
                var result = new byte[data.Length];
                var stream = new byte[16];
                for (int offset = 0; offset < data.Length; offset += 16)
                {
                    _aes.ProcessBlock(_counter, 0, stream, 0);
                    for (int i = 0; i < 16 && offset + i < data.Length; i++)
                    {
                        result[offset + i] = (byte)(data[offset + i] ^ stream[i]);
                    }
                    for (int i = 15; i >= 12 && ++_counter[i] == 0; i--)
                    {
                    }
                }
                return result;
            }
        }
    }
}
