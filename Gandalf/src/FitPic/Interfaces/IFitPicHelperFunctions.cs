/*
 * Checks camera permission asynchronously and reports which hearing instrument sides are in use
 * and whether a RIE device is present.
 */
using System.Threading.Tasks;

namespace Gandalf.FitPic.Interfaces
{
	public interface IFitPicHelperFunctions
	{
		Task<bool> AreCameraPermissionsAllowed();
		bool LeftHearingInstrumentIsInUse { get; }
		bool RightHearingInstrumentIsInUse { get; }
		bool HasRieDevice { get; }
	}
}
