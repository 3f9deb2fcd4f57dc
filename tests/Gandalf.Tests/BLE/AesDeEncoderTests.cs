/*
 * Every end comes from Side, which gives SetKeys the decrypt key first and the encrypt key second.
 * The two ends swap the 32-byte keys, so each decrypts what the other encrypts. The same plaintext
 * encrypts differently each time, and each test decrypts messages in the order they were
 * encrypted.
 */
using System.Linq;
using System.Text;
using BLE.HI;
using CyveZo.XPlatform.Security;
using Xunit;

namespace Gandalf.Tests.BLE
{
    /// <summary>
    /// The link cipher: what one side encrypts the other decrypts with the swapped keys, message
    /// after message; with the integrity check a wrong key or a changed byte is refused.
    /// </summary>
    public class AesDeEncoderTests
    {
        private static readonly byte[] AppKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] HiKey = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();

        private static AESDeEncoder Side(byte[] decrypt, byte[] encrypt, bool mic)
        {
            var coder = new AESDeEncoder(null, mic);
            coder.SetKeys(decrypt, encrypt);
            return coder;
        }

        [Fact]
        public void MessagesRoundTripInOrder()
        {
            var app = Side(HiKey, AppKey, mic: true);
            var hi = Side(AppKey, HiKey, mic: true);
            var first = Encoding.UTF8.GetBytes("APP says hi, a message longer than one block");
            var second = Encoding.UTF8.GetBytes("APP says hi, a message longer than one block");

            var c1 = app.Encrypt(first);
            var c2 = app.Encrypt(second);

            Assert.NotEqual(c1, c2);
            // With the check on, 4 bytes are added: the 44-byte message, longer than one 16-byte
            // block, becomes 48 bytes.
            Assert.Equal(first.Length + 4, c1.Length);
            Assert.Equal(first, hi.Decrypt(c1));
            Assert.Equal(second, hi.Decrypt(c2));
            Assert.Equal(Encoding.UTF8.GetBytes("HI says hi"), app.Decrypt(hi.Encrypt(Encoding.UTF8.GetBytes("HI says hi"))));
        }

        [Fact]
        public void AWrongKeyOrAChangedByteFails()
        {
            var app = Side(HiKey, AppKey, mic: true);
            var wrongKey = AppKey.Select(b => (byte)(b ^ 0xFF)).ToArray();
            var plain = Encoding.UTF8.GetBytes("HI says hi");

            // With the check on, a wrong decrypt key throws MicValidationException instead of
            // returning wrong bytes.
            Assert.Throws<MicValidationException>(() => Side(wrongKey, HiKey, mic: true).Decrypt(app.Encrypt(plain)));
            var changed = app.Encrypt(plain);
            // Flipping the low bit of the first byte must also fail the check.
            changed[0] ^= 1;
            Assert.Throws<MicValidationException>(() => Side(AppKey, HiKey, mic: true).Decrypt(changed));
            // Without the check nothing throws: the wrong key just yields bytes that differ from
            // the plaintext.
            Assert.NotEqual(plain, Side(wrongKey, HiKey, mic: false).Decrypt(Side(HiKey, AppKey, mic: false).Encrypt(plain)));
        }
    }
}
