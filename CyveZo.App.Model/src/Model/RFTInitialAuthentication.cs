using System;

namespace Model
{
    /// <summary>
    ///     Representation of an RFT certificate.
    /// </summary>
    public class RFTInitialAuthentication
    {
        private const ushort RSA_ENCRYPTED_MESSAGE_BYTE_SIZE = 128;
        private const ushort RSA_PAYLOAD_MESSAGE_BYTE_SIZE = 117;
        private const ushort RSA2K_SIGNATURE_BYTE_SIZE = 256;
        private const ushort CERTIFICATE_HEADER_BYTE_SIZE = 8;
        private const ushort SHA2_HASH_BYTE_SIZE = 32;
        private const ushort CHALLENGE_BYTE_SIZE = 16;
        private const ushort BT_ADDRESS_BYTE_SIZE = 6;
        private const ushort HIID_BYTE_SIZE = 20;
        /// <summary>
        /// Two 8-byte halves give 16 bytes each, so TOKEN_BASE_KEY_BYTE_SIZE is 32.
        /// </summary>
        private const ushort AES_KEY_BYTE_SIZE = sizeof(ulong) + sizeof(ulong);
        private const ushort AES_COUNTER_BYTE_SIZE = sizeof(ulong) + sizeof(ulong);
        private const ushort TOKEN_BASE_KEY_BYTE_SIZE = AES_KEY_BYTE_SIZE + AES_COUNTER_BYTE_SIZE;
        private const ushort FSW_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE = 64;
        private const byte HI_IS_NOT_PREFITTED = 0x00;
        private const byte HI_IS_PREFITTED = 0x01;

        private ushort rftType;
        private byte[] hiid;
        private ulong btAddress;
        private ushort hiRftAuthenticationDataLength;
        private byte[] hiRftAuthenticationData;
        private UInt32 rftID;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="RFTInitialAuthentication" /> class.
        /// </summary>
        /// <param name="data">The initial RFT certificate to verify.</param>
        public RFTInitialAuthentication(byte[] data)
        {
            // Parsing happens here. A short or inconsistent certificate throws
            // RFTCertificateException from the constructor, and a null array throws
            // NullReferenceException.
            this.VerifyRftInitialCommonPackageFromHsm(data);
        }

        #region Properties

        /// <summary>
        ///     Gets the type of the RFT.
        /// </summary>
        /// <value>
        ///     The type of the RFT.
        /// </value>
        public ushort RFTType
        {
            get
            {
                return this.rftType;
            }
        }

        /// <summary>
        ///     Gets the RFT identifier.
        /// </summary>
        /// <value>
        ///     The RFT identifier.
        /// </value>
        public UInt32 RFTID
        {
            get
            {
                return this.rftID;
            }
        }

        /// <summary>
        ///     Gets the time stamp.
        /// </summary>
        /// <value>
        ///     The time stamp.
        /// </value>
        public DateTime Timestamp
        {
            get
            {
                // Not read from the certificate; each read returns the current local time.
                return DateTime.Now;
            }
        }

        /// <summary>
        ///     Gets the hiid.
        /// </summary>
        /// <value>
        ///     The hiid.
        /// </value>
        public byte[] HIID
        {
            get
            {
                return this.hiid;
            }
        }

        /// <summary>
        ///     Gets the bt address.
        /// </summary>
        /// <value>
        ///     The bt address.
        /// </value>
        public ulong BtAddress
        {
            get
            {
                return this.btAddress;
            }
        }

        /// <summary>
        ///     Gets the length of the hi certification data.
        /// </summary>
        /// <value>
        ///     The length of the hi certification data.
        /// </value>
        public ushort HiRFTAuthenticationDataLength
        {
            get
            {
                return this.hiRftAuthenticationDataLength;
            }
        }

        /// <summary>
        ///     Gets the hi certification data.
        /// </summary>
        /// <value>
        ///     The hi certification data.
        /// </value>
        public byte[] HiRFTAuthenticationData
        {
            get
            {
                return this.hiRftAuthenticationData;
            }
        }
        #endregion

        /// <summary>
        ///     Parses the received RFT initial certificate.
        /// </summary>
        /// <param name="receivedRftInitialCertificate">
        ///     Received RFT initial certificate from the HSM.
        /// </param>
        private void VerifyRftInitialCommonPackageFromHsm(byte[] receivedRftInitialCertificate)
        {
            // 8 + 256 + 2 + 6 + 4 + 20 + 6 + 2 = 304 bytes, covering the header, the signature and
            // every fixed field with an empty authentication data block.
            const int minimumCertificateLength =
                CERTIFICATE_HEADER_BYTE_SIZE
                + RSA2K_SIGNATURE_BYTE_SIZE
                + sizeof(ushort)
                + 6
                + sizeof(UInt32)
                + HIID_BYTE_SIZE
                + BT_ADDRESS_BYTE_SIZE
                + sizeof(ushort);

            if (receivedRftInitialCertificate.Length < minimumCertificateLength)
            {
                throw new RFTCertificateException("The RFT initial certificate is too short.");
            }

            // Data aligned without signature.
            var dataAligned = new byte[receivedRftInitialCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE];

            // Signature.
            var signatureData = new byte[RSA2K_SIGNATURE_BYTE_SIZE];

            // Build data aligned.
            Array.Copy(receivedRftInitialCertificate, dataAligned, CERTIFICATE_HEADER_BYTE_SIZE);
            // The received layout is header (8), then signature (256), then body; dataAligned
            // holds the header followed by the body. For 304 bytes, dataAligned holds 48.
            Array.Copy(
                receivedRftInitialCertificate,
                CERTIFICATE_HEADER_BYTE_SIZE + RSA2K_SIGNATURE_BYTE_SIZE,
                dataAligned,
                CERTIFICATE_HEADER_BYTE_SIZE,
                receivedRftInitialCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE - CERTIFICATE_HEADER_BYTE_SIZE);

            // Get the signature
            Array.Copy(receivedRftInitialCertificate, CERTIFICATE_HEADER_BYTE_SIZE, signatureData, 0, RSA2K_SIGNATURE_BYTE_SIZE);

            // Offsets index dataAligned, where the body starts right after the header: rftType at
            // 8, rftID at 16, hiid at 20, btAddress at 40, length at 46 and data at 48.
            var offset = CERTIFICATE_HEADER_BYTE_SIZE;

            // Get rftType.
            this.rftType = read16LE(dataAligned, offset);
            offset += sizeof(ushort);

            // Skip to rftid
            offset += 6;

            // Get rftid
            this.rftID = read32LE(dataAligned, offset);
            offset += sizeof(UInt32);

            // Get hiid.
            this.hiid = new byte[HIID_BYTE_SIZE];
            Array.Copy(dataAligned, offset, this.hiid, 0, this.hiid.Length);
            offset += HIID_BYTE_SIZE;

            // Get btAddress.
            var tempAddress = new byte[sizeof(ulong)];
            // Only 6 bytes are copied into an 8-byte buffer, so the top two bytes stay zero.
            Array.Copy(dataAligned, offset, tempAddress, 0, BT_ADDRESS_BYTE_SIZE);
            // BitConverter reads in the machine's byte order, unlike read16LE and read32LE, which
            // are always little-endian.
            this.btAddress = BitConverter.ToUInt64(tempAddress, 0);
            offset += BT_ADDRESS_BYTE_SIZE;

            // Get hiRFTCertificateDataLength.
            this.hiRftAuthenticationDataLength = read16LE(dataAligned, offset);
            offset += sizeof(ushort);

            // Get hiRFTCertificateData.
            if (this.hiRftAuthenticationDataLength > dataAligned.Length - offset)
            {
                throw new RFTCertificateException("The RFT initial certificate data length exceeds the received data.");
            }

            this.hiRftAuthenticationData = new byte[this.hiRftAuthenticationDataLength];
            // Bytes after the authentication data are ignored.
            Array.Copy(dataAligned, offset, this.hiRftAuthenticationData, 0, this.hiRftAuthenticationData.Length);
            offset += this.hiRftAuthenticationDataLength;
        }

        /// <summary>
        ///     Reads a 16-bit little endian word from a buffer at a given index.
        /// </summary>
        /// <param name="source">The buffer to read the 16-bit word from.</param>
        /// <param name="index">The index to start from in the buffer.</param>
        /// <returns>The little endian 16-bit word.</returns>
        private static ushort read16LE(byte[] source, int index)
        {
            // Low byte first: bytes 0x34, 0x12 give 0x1234.
            return (ushort) (source[index] | (source[index + 1] << 8));
        }

        /// <summary>
        ///     Reads a 32-bit little endian word from a buffer at a given index.
        /// </summary>
        /// <param name="source">The buffer to read the 32-bit word from.</param>
        /// <param name="index">The index to start from in the buffer.</param>
        /// <returns>The little endian 32-bit word.</returns>
        private static UInt32 read32LE(byte[] source, int index)
        {
            // Each higher byte is widened to UInt32 before shifting. For example, bytes 01 02 03
            // 04 give 0x04030201.
            return source[index]
                | (UInt32) source[index + 1] << 8
                | (UInt32) source[index + 2] << 16
                | (UInt32) source[index + 3] << 24
            ;
        }
    }
}
