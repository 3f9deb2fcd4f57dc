/*
 * Holds one RSR response together with its instrument id, status, messages and receipt details.
 */
using System;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.App.Cloud
{
	public class RSRResponseInfo
	{
		public String HiId { get; set; }

		/// <summary>
		/// Returns null for a null HiId. Otherwise passes it through
		/// GetBytesFromBase64EncodedString and formats the bytes with BitConverter.ToString, the
		/// format HIIDAsString uses, so the two can be compared as strings.
		/// </summary>
		public string ComparableHiId() 
		{
			if (HiId == null)
			{
				return null;
			}
			return BitConverter.ToString(ConversionHelpers.GetBytesFromBase64EncodedString(HiId));
		}

		public String BTAddress { get; set; }
		public string Id { get; set; }
		public string AutoReplyMessage { get; set; }
		public string DispenserMessage { get; set; }
		public RSRStatus Status { get; set; }

		public string Content { get; set;}
		public DateTimeOffset ReceivedDate { get; set; }
		public Boolean IsNew { get; set; }
		public String Description { get; set; }
	}
}
