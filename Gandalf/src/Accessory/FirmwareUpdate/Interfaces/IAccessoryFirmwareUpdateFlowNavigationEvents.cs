/*
 * Declares the event channel for the accessory firmware update flow. Each user tap or update
 * outcome has an event paired with a Raise method: views call the Raise method and the flow
 * navigation logic subscribes to the event, so neither side holds a reference to the other.
 */
namespace Gandalf.Accessory.FirmwareUpdate.Interfaces
{
	using System;

	public interface IAccessoryFirmwareUpdateFlowNavigationEvents
	{
		event EventHandler UserTappedContinueFromIntroView;
		void RaiseUserTappedContinueFromIntroView();

		event EventHandler UserTappedCancelFirmwareUpdateNavigationBarItem;
		void RaiseUserTappedCancelFirmwareUpdateNavigationBarItem();

		event EventHandler UserTappedStartFirmwareUpdate;
		void RaiseUserTappedStartFirmwareUpdate();

		/// <summary>
		/// The bool argument is the failedToConfirm flag passed to the Raise method;
		/// DidFinalizeFlow carries the same flag.
		/// </summary>
		event EventHandler<bool> FirmwareUpdateFailed;
		void RaiseFirmwareUpdateFailed(bool failedToConfirm);

		event EventHandler UserTappedRetryOnFirmwareUpdateFailed;
		void RaiseUserTappedRetryOnFirmwareUpdateFailed();

		event EventHandler UserTappedExitOnFirmwareUpdateFailed;
		void RaiseUserTappedExitOnFirmwareUpdateFailed();

		event EventHandler FirmwareUpdateSucceeded;
		void RaiseFirmwareUpdateSucceeded();

		event EventHandler UserTappedCloseToInstallationCompleted;
		void RaiseUserTappedCloseToInstallationCompleted();

		event EventHandler<bool> DidFinalizeFlow;

		void RaiseDidFinalizeFlow(bool failedToConfirm);
	}
}
