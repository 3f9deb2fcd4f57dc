/*
 * Exception carrying a one-byte error code from a BLE device, with ErrorMessage turning known
 * codes into fixed text and ToString combining both.
 */
using CyveZo.App.BLE;
using System;

namespace CyveZo.App.HI
{
    public class HIPlatformException : BLEDeviceException
    {
        public HIPlatformException(IBLEDevice device, byte error) : base(device)
        {
            errorCode = error;
        }

        byte errorCode;
        public byte ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public string ErrorMessage
        {
            get
            {
                // Codes not among the constants fall to the default branch, for example 0x05,
                // 0x08, 0x0a to 0x0c and 0x80.
                switch (errorCode)
                {
                    case ErrorInvalidHandle:
                        return "Invalid handle";
                    case ErrorReadNotPermitted:
                        return "Read not permitted";
                    case ErrorWriteNotPermitted:
                        return "Write not permitted";
                    case ErrorInvalidPDU:
                        return "Invalid PDU";
                    case ErrorCommandNotRecognized:
                        return "Command not recognized";
                    case ErrorInvalidOffset:
                        return "Invalid offset";
                    case ErrorTooManyErrorsBufferOverflow:
                        return "Too many errors - buffer overflow";
                    case ErrorInvalidAttributeValueLength:
                        return "Attribute value length";
                    case ErrorChallengeMustBeTaken:
                        return "Challenge must be taken";
                    case ErrorResourceBusy:
                        return "Resource busy";
                    default:
                        // The byte is formatted in decimal, so error 0x05 reads "Undefined error
                        // 5" and 0x8F reads "Undefined error 143".
                        return $"Undefined error {errorCode}";
                }
            }
        }

        /// <summary>
        /// Replaces the base exception's text, so anything logging ToString sees only code and
        /// message, without the base message or stack trace.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ErrorCode={0}, ErrorMessage={1}", ErrorCode, ErrorMessage);
        }

        /// <summary>
        /// Kept private, so callers compare ErrorCode against raw byte values or use ErrorMessage.
        /// </summary>
        private const byte ErrorInvalidHandle = 0x01;
        private const byte ErrorReadNotPermitted = 0x02;
        private const byte ErrorWriteNotPermitted = 0x03;
        private const byte ErrorInvalidPDU = 0x04;
        private const byte ErrorCommandNotRecognized = 0x06;
        private const byte ErrorInvalidOffset = 0x07;
        private const byte ErrorTooManyErrorsBufferOverflow = 0x09;
        private const byte ErrorInvalidAttributeValueLength = 0x0d;
        private const byte ErrorChallengeMustBeTaken = 0x81;
        private const byte ErrorResourceBusy = 0x82;
    }
}
