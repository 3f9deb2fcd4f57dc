using Gandalf.Nudging;

namespace Gandalf.UI
{
	/// <summary>
	/// The nudging levels offered on the intro page; each choice is stored as the level of the
	/// same value.
	/// </summary>
	public enum NudgingChoice
	{
		Beginner = (int)NudgingLevel.NewToHearingLevel,
		Intermediate = (int)NudgingLevel.LearnMoreLevel,
		Expert = (int)NudgingLevel.ExpertLevel
	}
}
