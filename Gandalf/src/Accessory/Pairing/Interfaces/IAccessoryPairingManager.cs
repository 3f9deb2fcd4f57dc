/*
 * Exposes what a pairing flow runs on: navigation manager and event channel, the accessory
 * manager, an error reporter, and the device found during the flow.
 */
namespace Gandalf.Accessory.Pairing.Interfaces
{
	#nullable enable

	using System.Threading.Tasks;
	using Gandalf.Accessory.Pairing.Managers;
	using CyveZo.App.Accessory;
	using CyveZo.App.Accessory.Device;
	using CyveZo.App.Accessory.Managers;

	public interface IAccessoryPairingManager
	{
		AccessoryPairingFlowNavigationManager FlowNavigationManager { get; }

		IAccessoryPairingFlowNavigationEvents FlowNavigationEvents { get; }

		IAccessoryManager AccessoryManager { get; }

		IAccessoryPairingFlowErrorReporter ErrorReporter { get; }

		IAccessoryDevice? FoundDevice { get; set; }

		/// <summary>
		/// The device defaults to null, so Start can be called with no device.
		/// </summary>
		Task Start(IAccessoryDevice? accessoryDevice = null);
		/// <summary>
		/// Unlike the firmware update and settings managers, Stop here returns a bool result.
		/// </summary>
		Task<bool> Stop();
	}
}
