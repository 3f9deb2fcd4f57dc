/*
 * Declares the tip types and a nudge handler that initializes, sets, accepts, declines and counts
 * use of nudge messages.
 */
namespace Gandalf.Nudging
{
	public enum TipType
	{
		NoTip = 0,
		MotivationalTip,
		FunctionalTip,
		// The Android views' names for these.
		Motivational = MotivationalTip
	}

	public interface INudge
	{
		NudgeInformation NudgeMessage { get; set; }
		void InitNudging();
		void SetNudgeMessage();
		void NudginghandleGotIt(NudgeInformation nudgemessage);
		void NudginghandleNoThanks();
		void IncrementNudgeUsecount(int nudgeItem);
	}
}
