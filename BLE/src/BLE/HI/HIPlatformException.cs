/*
 * Wraps a one-byte error code from a device in an exception derived from BLEDeviceException, which
 * receives the device. The constructor stores the code as given, ErrorMessage maps it through the
 * named constants on each read, and ToString joins the raw number with that text.
 */
using System;

namespace BLE.HI
{
	/// <summary>
	/// Carries the one-byte error code reported by the device. ErrorMessage turns the known codes
	/// into text.
	/// </summary>
	public class HIPlatformException : BLEDeviceException
	{
		public HIPlatformException(IBLEDevice device, byte error)
			: base(device)
		{
			this.errorCode = error;
		}

		/// <summary>
		/// Set only in the constructor, so ErrorCode and ErrorMessage stay the same for the life of
		/// the exception.
		/// </summary>
		byte errorCode;
		const byte ErrorInvalidHandle = 0x01;
		const byte ErrorReadNotPermitted = 0x02;
		const byte ErrorWriteNotPermitted = 0x03;
		const byte ErrorInvalidPDU = 0x04;
		const byte ErrorCommandNotRecognized = 0x06;
		const byte ErrorInvalidOffset = 0x07;
		const byte ErrorTooManyErrorsBufferOverflow = 0x09;
		const byte ErrorInvalidAttributeValueLength = 0x0D;
		/// <summary>
		/// Every byte value is accepted, and any value without a constant here falls to the default
		/// message.
		/// </summary>
		const byte ErrorChallengeMustBeTaken = 0x81;
		const byte ErrorResourceBusy = 0x82;

		public byte ErrorCode { get { return errorCode; } }
		public string ErrorMessage
		{
			get
			{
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
						// Unlisted codes, such as 0x05 or 0x08, still give a message that includes
						// the number.
						return String.Format("Undefined error {0}", errorCode);
				}
			}
		}

		public override string ToString()
		{
			// The byte formats as a decimal number, so code 0x0D gives "ErrorCode=13,
			// ErrorMessage=Attribute value length".
			return String.Format("ErrorCode={0}, ErrorMessage={1}", ErrorCode, ErrorMessage);
		}
	}
}
