using System;
namespace Gandalf.ROS.Common
{
	/// <summary>
	/// Flags: more than one result can apply together.
	/// </summary>
	[Flags]
	public enum RSRPreflightResult
	{
		None = 0,
		HearingHasChanged = 1, // Patient has no "old" and does not know what "old" is. This result is in the moment having no impact on pairing.
		HearingAidsAreFaulty = 2,
		HearingAidsDoNotFit = 4,
	}
}
