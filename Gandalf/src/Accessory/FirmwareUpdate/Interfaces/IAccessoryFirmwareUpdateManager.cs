/*
 * Exposes what a firmware update flow runs on: its navigation manager and event channel, the
 * accessory manager, and the device being updated.
 */
namespace Gandalf.Accessory.FirmwareUpdate.Interfaces
{
	#nullable enable

	using Gandalf.Accessory.FirmwareUpdate.Managers;
	using CyveZo.App.Accessory;
	using CyveZo.App.Accessory.Device;
	using CyveZo.App.Accessory.Managers;
	using System.Threading.Tasks;

	public interface IAccessoryFirmwareUpdateManager
	{
		AccessoryFirmwareUpdateFlowNavigationManager FlowNavigationManager { get; }

		IAccessoryFirmwareUpdateFlowNavigationEvents FlowNavigationEvents { get; }

		IAccessoryManager AccessoryManager { get; }

		/// <summary>
		/// Settable and nullable, so it can hold no device; Start receives the device directly.
		/// </summary>
		IAccessoryDevice? FoundDevice { get; set; }

		Task Start(IAccessoryDevice accessoryDevice);
		Task Stop();
	}
}
