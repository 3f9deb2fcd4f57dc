using System;
using Gandalf.Classes;

namespace Gandalf.Nudging
{
	/// <summary>
	/// A tip with the user's progress on it, as kept in a nudging cache.
	/// </summary>
	public class NudgeInformation : NudgeDescriptor, ICacheItem
	{
		private bool shown;

		public NudgeInformation()
		{
		}

		/// <summary>
		/// A new tip from its descriptor, not yet shown, skipped or used.
		/// </summary>
		public NudgeInformation(NudgeDescriptor descriptor)
		{
			NudgeKeyHeader = descriptor.NudgeKeyHeader;
			NudgeKey = descriptor.NudgeKey;
			NudgeImage = descriptor.NudgeImage;
			TipType = descriptor.TipType;
			NudgeItem = descriptor.NudgeItem;
			StartDay = descriptor.StartDay;
			EnvironmentID = descriptor.EnvironmentID;
			Satisfy = descriptor.Satisfy;
			UseCountBeforeSkip = descriptor.UseCountBeforeSkip;
			GuidingTipGroup = descriptor.GuidingTipGroup;
		}

		/// <summary>
		/// Raised each time the tip is marked as shown.
		/// </summary>
		public event EventHandler ShownComplete;

		/// <summary>
		/// Whether the tip is about the quick buttons, which sit on the selected program card.
		/// </summary>
		public bool IsQuickButtonNudge()
		{
			switch (NudgeItem)
			{
				case NudgeItem.QuickButtonsAll:
				case NudgeItem.QuickButtonNoiseFilter:
				case NudgeItem.QuickButtonSpeechClarity:
				case NudgeItem.QuickButtonHearEveryone:
				case NudgeItem.QuickButtonNoiseFilterWind:
				case NudgeItem.QuickButtonTrebleAndBass:
				case NudgeItem.QuickButtonSpeechFocus:
				case NudgeItem.CardSmartButtons:
					return true;
				default:
					return false;
			}
		}

		public bool Shown
		{
			get { return shown; }
			set
			{
				shown = value;
				if (value)
				{
					ShownComplete?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool Skipped { get; set; }
		public bool Configured { get; set; }
		public bool ShowFromArchive { get; set; }
		public int UsedCount { get; set; }
		public bool IsNew { get; set; }

		/// <summary>
		/// A tip that belongs to a program environment points at that program in the top carousel.
		/// </summary>
		public bool IsTopCarouselNudge()
		{
			return EnvironmentID != 0;
		}
	}
}
