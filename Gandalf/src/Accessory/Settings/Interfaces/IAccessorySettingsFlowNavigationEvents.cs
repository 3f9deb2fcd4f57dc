/*
 * Event channel for the accessory settings flow: permission and Bluetooth changes, search
 * outcomes, user taps and device deletion each have an event and a Raise method that fires it.
 */
namespace Gandalf.Accessory.Settings.Interfaces
{
	using Gandalf.Accessory.Settings.Page.Base;
	using System;

	public interface IAccessorySettingsFlowNavigationEvents
	{
		event EventHandler PermissionGranted;
		void RaisePermissionGranted();

		event EventHandler BluetoothEnabled;
		void RaiseBluetoothEnabled();

		/// <summary>
		/// Raise takes an AccessorySettingsFlowParameter while the event delivers
		/// AccessoryEventArgs, so the parameter reaches handlers inside an AccessoryEventArgs.
		/// </summary>
		event EventHandler<AccessoryEventArgs> AccessoryFound;
		void RaiseAccessoryFound(AccessorySettingsFlowParameter accessoryFound);

		event EventHandler AccessoryNotFound;
		void RaiseAccessoryNotFound();

		event EventHandler AccessoryNotMagicPaired;
		void RaiseAccessoryNotMagicPaired();

		event EventHandler UserPressedTryAgainNotFoundDevice;
		void RaiseUserPressedTryAgainNotFoundDevice();

		event EventHandler UserTappedBackButton;
		void RaiseUserTappedBackButton();

		event EventHandler UserTappedExitButton;
		void RaiseUserTappedExitButton();

		event EventHandler DeviceDeleted;
		void RaiseDeviceDeleted();
	}
}
