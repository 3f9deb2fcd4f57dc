/*
 * Defines exception types for cloud work. CloudException is the base of the general errors.
 * RFUCertificateException derives from SecurityException instead, so a catch for CloudException
 * does not catch it. RFUCertificateException keeps the RFU id, instrument and package type and
 * builds a default message from them.
 */
using System;
using System.Security;

using CyveZo.XPlatform.CloudCommonData;

namespace Cloud
{
	public class CloudException : Exception
	{
		public CloudException()
		{
		}

		public CloudException(string message)
			: base(message)
		{
		}

		public CloudException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	public class NoDevicesConnectedException : CloudException
	{
		/// <summary>
		/// Used when no message is given.
		/// </summary>
		private const string DefaultMessage = "No registred devices connected";

		public NoDevicesConnectedException()
			: this(DefaultMessage)
		{
		}

		public NoDevicesConnectedException(string message)
			: base(message)
		{
		}

		public NoDevicesConnectedException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	public class RFUCertificateException : SecurityException
	{
		public RFUCertificateException(string rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type)
			: this(rfuId, hi, type, null, null)
		{
		}

		public RFUCertificateException(string rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type, string message)
			: this(rfuId, hi, type, message, null)
		{
		}

		/// <summary>
		/// Only a null message falls back to the default. An empty string is kept as it is.
		/// </summary>
		public RFUCertificateException(string rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type, string message, Exception inner)
			: base(message ?? GetDefaultMessage(rfuId, hi, type), inner)
		{
			RfuType = type;
			Hi = hi;
			RfuId = rfuId;
		}

		private static string GetDefaultMessage(string rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type)
		{
			// Null parts print as "<null>". The HIID uses the dashed hex form from HIIDAsString.
			return $"Certificate failure for RFU of type {type} with id {rfuId ?? "<null>"} and HIID {hi?.HIIDAsString ?? "<null>"}";
		}

		public string RfuId { get; }

		public HearingInstrumentInfo Hi { get; }

		public RemotePackageDataTypeRFU RfuType { get; }
	}

	public class ROSUnavailableException : CloudException
	{
		public ROSUnavailableException()
			: base()
		{
		}

		public ROSUnavailableException(string message)
			: base(message)
		{
		}

		public ROSUnavailableException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
