/*
 * Enums for the FitPic flow kind, the fit kind, and the hearing side.
 */
namespace Gandalf.FitPic
{
	public enum FitPicFlowType
	{
		HcpFlow,
		HcpFlowFromReference,
		PatientFlow
	}

	public enum FitType
	{
		ReferenceFit,
		ReferenceFitCandidate,
		CurrentFit
	}

	public enum HearingSide
	{
		Left,
		Right,
	}
}
