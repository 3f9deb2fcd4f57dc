/*
 * Event channel for the accessory pairing flow, grouped by the page or dialog each event belongs
 * to. Every event has a matching Raise method: pages and dialogs call the Raise method and the
 * flow navigation logic subscribes, so neither side references the other. Only
 * DidSelectAccessoryType and SearchForAccessorySucceeded carry data; every other event is a plain
 * EventHandler with no argument.
 */
namespace Gandalf.Accessory.Pairing.Interfaces
{
	#nullable enable

	using CyveZo.App.Accessory.Device;
	using CyveZo.App.Accessory.Enums;
	using System;

	/// <summary>
	/// Interface for the RunGPRPairing navigation events
	/// </summary>
	public interface IAccessoryPairingFlowNavigationEvents
	{
		#region Double tap on flow list cell
		event EventHandler? UserTappedExitPairing;
		void RaiseUserTappedExitPairing();
		#endregion

		#region AccessoryType page
		/// <summary>
		/// The chosen AccessoryType travels as the event argument, so the subscriber gets it
		/// without reading shared state.
		/// </summary>
		event EventHandler<AccessoryType>? DidSelectAccessoryType;
		void RaiseDidSelectAccessoryType(AccessoryType accessoryType);
		#endregion

		#region Searching for accessory page
		event EventHandler? SearchForAccessoryTimedOut;
		/// <summary>
		/// This Raise method is spelled with an underscore, unlike its event
		/// SearchForAccessoryTimedOut.
		/// </summary>
		void RaiseSearchForAccessory_TimedOut();

		/// <summary>
		/// A successful search hands the found IAccessoryDevice to the subscriber as the event
		/// argument.
		/// </summary>
		event EventHandler<IAccessoryDevice>? SearchForAccessorySucceeded;
		void RaiseSearchForAccessorySucceeded(IAccessoryDevice accessoryDevice);
		#endregion

		#region Searching for hearing instruments (GPR pairing) page
		/// <summary>
		/// Timeout and the phone-to-accessory pairing outcomes carry no data; each outcome has its
		/// own event.
		/// </summary>
		event EventHandler? SearchForHearingInstrumentsTimedOut;
		void RaiseSearchForHearingInstrumentsTimedOut();

		event EventHandler? PairingMobilePhoneWithAccessoryFailed;
		void RaisePairingMobilePhoneWithAccessoryFailed();

		event EventHandler? PairingMobilePhoneWithAccessorySucceeded;
		void RaisePairingMobilePhoneWithAccessorySucceeded();
		#endregion

		#region GPR pairing guide page
		event EventHandler? UserTappedDoneWithMagicPairingGuide;
		void RaiseUserTappedDoneWithMagicPairingGuide();
		#endregion

		#region GPR pairing intro page
		event EventHandler? UserTappedDoneWithMagicPairingIntro;
		void RaiseUserTappedDoneWithMagicPairingIntro();

		/// <summary>
		/// Success, guide and show-me-how events on the intro page are separate, so each gets its
		/// own handler.
		/// </summary>
		event EventHandler? MagicPairingSucceeded;
		void RaiseMagicPairingSucceeded();

		event EventHandler? UserTappedShowMeHowToEnableMagicPairingMode;
		void RaiseUserTappedShowMeHowToEnableMagicPairingMode();
		#endregion

		#region Legacy pairing / Pairing completed page
		event EventHandler? UserTappedOkToPairingCompleted;
		void RaiseUserTappedOkToPairingCompleted();

		event EventHandler? UserTappedCancelPairingNavigationBarItem;
		void RaiseUserTappedCancelPairingNavigationBarItem();

		/// <summary>
		/// Success of magic pairing is declared in the intro page region, its failure here.
		/// </summary>
		event EventHandler? MagicPairingFailed;
		void RaiseMagicPairingFailed();

		event EventHandler? AccessoryAdded;
		void RaiseAccessoryAdded();
		#endregion

		#region Dialogs

		/// <summary>
		/// Each dialog button has its own event named Dialog_Button, and the Raise methods repeat
		/// those names, so one handler handles exactly one choice.
		/// </summary>
		event EventHandler? CancelPairingDialog_Resume;
		void RaiseCancelPairingDialog_Resume();

		event EventHandler? CancelPairingDialog_Cancel;
		void RaiseCancelPairingDialog_Cancel();

		event EventHandler? CouldNotBeFoundDialog_SearchAgain;
		void RaiseCouldNotBeFoundDialog_SearchAgain();

		event EventHandler? CouldNotBeFoundDialog_Cancel;
		void RaiseCouldNotBeFoundDialog_Cancel();

		event EventHandler? PairingFailedDialog_Retry;
		void RaisePairingFailedDialog_Retry();

		event EventHandler? PairingFailedDialog_Cancel;
		void RaisePairingFailedDialog_Cancel();

		event EventHandler? HearingInstrumentsNotConnectedDialog_TryAgain;
		void RaiseHearingInstrumentsNotConnectedDialog_TryAgain();
        #endregion

        /// <summary>
        /// Declared outside every region; signals that Bluetooth was turned on and carries no
        /// argument.
        /// </summary>
        event EventHandler? BluetoothEnabled;
        void RaiseBluetoothEnabled();
    }
}
