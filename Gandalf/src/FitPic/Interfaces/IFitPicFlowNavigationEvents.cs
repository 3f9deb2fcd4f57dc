/*
 * Event channel for the FitPic flow: legal consent, intro and video guide choices, camera
 * permission, capture, photo decisions, fit info updates, insertion guide completion and closing
 * each have an event and a Raise method. Pages call the Raise method and the navigation logic
 * subscribes. None of the events carries data.
 */
using System;

namespace Gandalf.FitPic.Interfaces
{
	public interface IFitPicFlowNavigationEvents
	{
		event EventHandler DidGrantLegalConsent;
		void RaiseDidGrantLegalConsent();
		event EventHandler DidSelectStartOnIntroPage;
		void RaiseDidSelectStartOnIntroPage();
		event EventHandler DidSelectShowMeOnIntroPage;
		void RaiseDidSelectShowMeOnIntroPage();
		event EventHandler DidSelectShowInsertionGuide;
		void RaiseDidSelectShowInsertionGuide();
		event EventHandler DidSelectStartOnVideoGuidePage;
		void RaiseDidSelectStartOnVideoGuidePage();
		event EventHandler DidSelectSkipVideoOnVideoGuidePage;
		void RaiseDidSelectSkipVideoOnVideoGuidePage();
		event EventHandler DidGrantCameraPermissions;
		void RaiseDidGrantCameraPermissions();
		/// <summary>
		/// Using a photo as reference and retaking photos are separate events, so each decision has
		/// its own handler.
		/// </summary>
		event EventHandler DidSelectUseAsReferencePhoto;
		void RaiseDidSelectUseAsReferencePhoto();
		event EventHandler DidSelectRetakePhotos;
		void RaiseDidSelectRetakePhotos();
		event EventHandler DidSelectCloseFitPicFlow;
		void RaiseDidSelectCloseFitPicFlow();
		event EventHandler DidCompleteCapture;
		void RaiseDidCompleteCapture();
		event EventHandler DidUpdateFitInfo;
		void RaiseDidUpdateFitInfo();
		event EventHandler DidCompleteInsertionGuide;
		void RaiseDidCompleteInsertionGuide();
	}
}
