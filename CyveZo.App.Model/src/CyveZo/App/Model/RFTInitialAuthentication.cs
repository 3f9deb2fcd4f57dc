/*
 * Parses an initial certificate package laid out as an 8-byte header, a 256-byte signature and a
 * body. The constructor parses at once. It rebuilds a buffer of header plus body without the
 * signature and reads little-endian fields from it: type, six skipped bytes, ID, a 20-byte
 * identifier, a 6-byte Bluetooth address, a 2-byte length and then that many authentication bytes.
 * The properties expose the fields read.
 */
using System;

namespace CyveZo.App.Model
{
    public class RFTInitialAuthentication
    {
        private const ushort RSA_ENCRYPTED_MESSAGE_BYTE_SIZE = 128;
        private const ushort RSA_PAYLOAD_MESSAGE_BYTE_SIZE = 117;
        /// <summary>
        /// The signature block sits between the header and the body in the received package.
        /// </summary>
        private const ushort RSA2K_SIGNATURE_BYTE_SIZE = 256;
        private const ushort CERTIFICATE_HEADER_BYTE_SIZE = 8; //2 bytes length + 6 bytes padding with 0
        private const ushort SHA2_HASH_BYTE_SIZE = 32; //SHA2-256 = 32 * 8 bits = 256 bits
        private const ushort CHALLENGE_BYTE_SIZE = 16;

        /// <summary>
        /// Only six bytes are read for the address; they are widened to eight when converted.
        /// </summary>
        private const ushort BT_ADDRESS_BYTE_SIZE = 6;
        private const ushort HIID_BYTE_SIZE = 20; //160 bits unique id

        private const ushort AES_KEY_BYTE_SIZE = 16;
        private const ushort AES_COUNTER_BYTE_SIZE = 16;
        private const ushort TOKEN_BASE_KEY_BYTE_SIZE = 32;

        private const ushort FSW_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE = 4 * AES_KEY_BYTE_SIZE;

        private const byte HI_IS_NOT_PREFITTED = 0;
        private const byte HI_IS_PREFITTED = 0x01;

        private ushort rftType;
        private byte[] hiid;
        private UInt64 btAddress;

        private ushort hiRftAuthenticationDataLength;
        private byte[] hiRftAuthenticationData;

        private uint rftID;

        /// <summary>
        /// Null input throws on .Length; too-short input throws from Array.Copy or the byte
        /// readers.
        /// </summary>
        public RFTInitialAuthentication(byte[] data)
        {
            VerifyRftInitialCommonPackageFromHsm(data);
        }

        public ushort RFTType => rftType;
        public UInt32 RFTID => rftID;
        /// <summary>
        /// Gives the current time on every read, not the time the package was parsed.
        /// </summary>
        public DateTime Timestamp => DateTime.Now;
        public byte[] HIID => hiid;
        public UInt64 BtAddress => btAddress;

        public ushort HiRFTAuthenticationDataLength => hiRftAuthenticationDataLength;

        public byte[] HiRFTAuthenticationData => hiRftAuthenticationData;

        private void VerifyRftInitialCommonPackageFromHsm(byte[] receivedRftInitialCertificate)
        {
            // The header is kept and only the signature is dropped: a 320-byte package gives 64
            // bytes.
            byte[] rftCommonData = new byte[(receivedRftInitialCertificate.Length - (RSA2K_SIGNATURE_BYTE_SIZE))];

            byte[] signature = new byte[RSA2K_SIGNATURE_BYTE_SIZE];
            Array.Copy(receivedRftInitialCertificate, rftCommonData, CERTIFICATE_HEADER_BYTE_SIZE);
            // The body is placed right after the header, so body offsets are shifted back by the
            // 256 signature bytes.
            Array.Copy(receivedRftInitialCertificate, CERTIFICATE_HEADER_BYTE_SIZE + RSA2K_SIGNATURE_BYTE_SIZE,
                rftCommonData, CERTIFICATE_HEADER_BYTE_SIZE,
                receivedRftInitialCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE - CERTIFICATE_HEADER_BYTE_SIZE);
            //cert from HSM is composed of header + signature + fitting data. Separate signature
            Array.Copy(receivedRftInitialCertificate, CERTIFICATE_HEADER_BYTE_SIZE, signature, 0, RSA2K_SIGNATURE_BYTE_SIZE);
            // Fields start past the header; in this buffer the type is at 8, the ID at 16, the
            // identifier at 20, the address at 40, the length at 46 and the data at 48.
            var offset = CERTIFICATE_HEADER_BYTE_SIZE;
            rftType = read16LE(rftCommonData, offset);
            offset += 2;
            // These six bytes after the type are skipped, not parsed.
            offset += 6;
            rftID = read32LE(rftCommonData, offset);
            offset += 4;
            hiid = new byte[HIID_BYTE_SIZE];
            Array.Copy(rftCommonData, offset, hiid, 0, hiid.Length);
            offset += HIID_BYTE_SIZE;
            byte[] temporalAddress = new byte[8];
            Array.Copy(rftCommonData, offset, temporalAddress, 0, BT_ADDRESS_BYTE_SIZE);
            // BitConverter uses the host's byte order; on little-endian hosts the six bytes become
            // the low 48 bits, and the two zero bytes make the high 16 bits zero.
            btAddress = BitConverter.ToUInt64(temporalAddress, 0);
            offset += BT_ADDRESS_BYTE_SIZE;
            hiRftAuthenticationDataLength = read16LE(rftCommonData, offset);
            offset += 2;
            // A length of zero gives an empty array; a length that runs past the buffer makes the
            // next copy throw.
            hiRftAuthenticationData = new byte[hiRftAuthenticationDataLength];
            Array.Copy(rftCommonData, offset, hiRftAuthenticationData, 0, hiRftAuthenticationData.Length);
            offset += hiRftAuthenticationDataLength;
        }

        private static ushort read16LE(byte[] source, int index)
        {
            // Low byte first: bytes 0x34, 0x12 give 0x1234.
            return ((UInt16)(source[index + 0] | source[index + 1] << 8));
        }

        private static UInt32 read32LE(byte[] source, int index)
        {
            // Low byte first: bytes 01 02 03 04 give 0x04030201.
            return (
                (UInt32)source[index + 0]
                | (UInt32)source[index + 1] << 8
                | (UInt32)source[index + 2] << 16
                | (UInt32)source[index + 3] << 24
            );
        }
    }
}
