/*
 * Entry point for FitPic: gates use on form factor, brand, OS version and face detection support,
 * starts a flow of a given FitPicFlowType, and stores FitInfo per hearing instrument side and
 * FitType.
 */
namespace Gandalf.FitPic.Interfaces
{
	using Gandalf.FitPic.Models;
	using Model;
	using System.Threading.Tasks;

	public interface IFitPicManager
	{
		BaseFitPicFlowNavigationManager FlowNavigationManager { get; }

		IFitPicFlowNavigationEvents FlowNavigationEvents { get; }

		bool IsEnabledForFormFactor { get; }
		bool IsEnabledForBrand { get; }
		bool IsEnabledForOSVersion { get; }
		bool IsFitGuideActivated { get; }
		bool IsFaceDetectionSupported { get; }

		Task Start(FitPicFlowType fitPicFlowType);

		bool CanUseFitPic();
		bool HasReferencePhoto(HearingInstrumentSide side);

		void DeactivateFitGuide();

		/// <summary>
		/// Save, load and delete each address one slot, chosen by the pair of side and FitType;
		/// SaveFitInfo returns a string.
		/// </summary>
		string SaveFitInfo(HearingInstrumentSide side, FitType fitType, FitInfo fitInfo);
		void DeleteFitInfo(HearingInstrumentSide side, FitType fitType);
		FitInfo LoadFitInfo(HearingInstrumentSide side, FitType fitType);

		bool IsVideoGuideEnabled { get; set; }
	}
}
