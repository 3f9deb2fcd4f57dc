/*
 * Holds data for remote support requests: a response with its status and messages, and a details
 * record.
 */
using System;

using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
	public class RSRResponseInfo
	{
		public string HiId { get; set; }

		/// <summary>
		/// Decodes the Base64 HiId to bytes and writes them in dashed hex form. This matches the
		/// format of HearingInstrumentInfo.HIIDAsString, so the two can be compared as strings. A
		/// null HiId returns null.
		/// </summary>
		public string ComparableHiId()
		{
			if (HiId == null)
				return null;
			return BitConverter.ToString(ConversionHelpers.GetBytesFromBase64EncodedString(HiId));
		}

		public string BTAddress { get; set; }

		public string Id { get; set; }

		public string AutoReplyMessage { get; set; }

		public string DispenserMessage { get; set; }

		public RSRStatus Status { get; set; }

		public string Content { get; set; }

		public DateTimeOffset ReceivedDate { get; set; }

		public bool IsNew { get; set; }

		public string Description { get; set; }
	}

	public class RSRDetailsInfo
	{
		public string DispenserMsg { get; set; }

		public string ID { get; set; }

		public string PackageData { get; set; }

		public RSRStatus Status { get; set; }

		public DateTimeOffset Date { get; set; }

		public RSRQuestionnaireInfo Questionnaire { get; set; }
	}
}
