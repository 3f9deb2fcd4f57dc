using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentMobile.Models
{
	/// <summary>
	/// Specifies the update type
	/// </summary>
	public enum UpdateType
	{
		/// <summary>
		/// Zero is the enum default, so an unset UpdateType means a status-only update.
		/// </summary>
		Status = 0, // Only Patient Status will be updated (Default)
		OptionalConsents = 1, // Patient status + Optional Consents will be updated
	}

	/// <summary>
	/// Patient
	/// </summary>
	public class PatientModel
	{
		/// <summary>
		/// Read-only from outside the assembly. Only SetMode changes it.
		/// </summary>
		private UpdateType _Mode = UpdateType.Status; // default

		public PatientModel()
		{
			// Gender defaults to Unknown rather than to the enum's zero value.
			Gender = GenderType.Unknown;
		}

		/// <summary>
		/// PatientID
		/// </summary>
		public string PatientID { get; set; }

		/// <summary>
		/// First name
		/// </summary>
		public string FirstName { get; set; }

		/// <summary>
		/// last name
		/// </summary>
		public string LastName { get; set; }

		/// <summary>
		/// Email
		/// </summary>
		public string Email { get; set; }

		/// <summary>
		/// language code
		/// </summary>
		public string LanguageCode { get; set; }

		/// <summary>
		/// Latest consent
		/// </summary>
		public ConsentModel Consent { get; set; }

		/// <summary>
		/// StoreID
		/// </summary>
		public string StoreID { get; set; }

		/// <summary>
		/// List of Hearing instruments
		/// </summary>
		public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

		/// <summary>
		/// Update Mode
		/// </summary>
		public UpdateType Mode
		{
			get { return _Mode; }
		}
		public GenderType Gender { get; set; }
		/// <summary>
		/// A default DateTimeOffset is used when no birth date is set.
		/// </summary>
		public DateTimeOffset DateOfBirth { get; set; }
		public ExperienceLevels UserExperienceLevel { get; set; }
		public double SNRLeft { get; set; }
		public double SNRRight { get; set; }
		public double WRNLeft { get; set; }
		public double WRNRight { get; set; }

		/// <summary>
		/// Sets the update mode
		/// </summary>
		/// <param name="mode"></param>
		internal void SetMode(UpdateType mode)
		{
			// Internal, so only this library decides whether optional consents go with the update.
			_Mode = mode;
		}
	}
}
