/*
 * Defines the exceptions the cloud layer raises for general failures and for remote update
 * certificate failures.
 */
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Security;

namespace CyveZo.App.Cloud
{
	public class CloudException : Exception
	{
		public CloudException() { }
		public CloudException(string message) : base(message) { }
		public CloudException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Uses its fixed DefaultMessage when no message is given.
	/// </summary>
	public class NoDevicesConnectedException : CloudException
	{
		const string DefaultMessage = "No registred devices connected";

		public NoDevicesConnectedException() : this(DefaultMessage){ }
		public NoDevicesConnectedException(string message) : base(message) { }
		public NoDevicesConnectedException(string message, Exception inner) : base(message, inner) { }
	}
	/// <summary>
	/// Derives from SecurityException rather than CloudException, so handlers that catch
	/// CloudException do not catch it.
	/// </summary>
	public class RFUCertificateException : SecurityException
	{
		public RFUCertificateException(String rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type) : this(rfuId,hi, type,null, null) { }
		public RFUCertificateException(String rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type, string message) : this(rfuId, hi, type, message, null) { }
		/// <summary>
		/// A null message is replaced with a generated one that names the type, the id and the
		/// instrument's HIID. A null id or instrument is shown as "&lt;null&gt;".
		/// </summary>
		public RFUCertificateException(String rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type, string message, Exception inner) : base(message ?? GetDefaultMessage(rfuId, hi, type), inner) 
		{
			RfuType = type;
			Hi = hi;
			RfuId = rfuId;
		}

		public String RfuId { get; }

		public HearingInstrumentInfo Hi { get; }

		public RemotePackageDataTypeRFU RfuType { get; }

		/// <summary>
		/// HIIDAsString renders the id as dash-separated hex pairs, or as an empty string when HIID
		/// is null.
		/// </summary>
		static String GetDefaultMessage(String rfuId, HearingInstrumentInfo hi, RemotePackageDataTypeRFU type)
		{
			return $"Certificate failure for RFU of type {type} with id {rfuId ?? "<null>"} and HIID {hi?.HIIDAsString ?? "<null>"}";
		}
	}
}
