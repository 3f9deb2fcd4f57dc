/*
 * Declares the nudging levels and a manager that picks the nudge message for a level, tracks
 * shown, skipped and used items, and exposes functional and motivational lists.
 */
using System;
using System.Collections.ObjectModel;

namespace Gandalf.Nudging
{

	/// <summary>
	/// NoNudgingLevel is -1, outside the 0 to 2 range of the real levels, so it stands for no level
	/// at all.
	/// </summary>
	public enum NudgingLevel
	{
		NoNudgingLevel = -1,
		NewToHearingLevel = 0,
		LearnMoreLevel = 1,
		ExpertLevel = 2
	}

	public interface INudgingManager
	{

		void ShowFromArchiveNudgeItem (NudgeInformation item, bool value);
		void MarkNudgeItemAsShown (NudgeInformation item);
		void ReloadItems ();
		void SetSkippedStatusOnMotivationalNudges (NudgingLevel nudginglevel);
		void IncrementUseCount (NudgeItem nudgeItem);

		void NudgingDoneSetTab (int tab);

		double GetElapsedTimeFromLastNudge ();

		NudgeInformation GetNudgingMessage (NudgingLevel level);


		event EventHandler NudgeResetCompleted;
		event EventHandler NudgingStateChanged;
		event EventHandler<int> NudgingDoneChanged;
		 
		ObservableCollection<NudgeInformation> NudgeFunctionalInfo { get; }
		ObservableCollection<NudgeInformation> NudgeMotivationallInfo { get; }
		bool AnyConnectedHearingInstruments { get; }
		bool NudgingEnabled { get; set; }

	}
}
