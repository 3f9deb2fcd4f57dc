/*
 * Whether a discovered system has both sides, or which side is missing.
 */
namespace CyveZo.App.Model
{
	public enum DiscoveredHearingSystemStatus
	{
		Complete,
		IncompleteLeftSideMissing,
		IncompleteRightSideMissing,
		IncompleteBothSidesMissing
	}
}
