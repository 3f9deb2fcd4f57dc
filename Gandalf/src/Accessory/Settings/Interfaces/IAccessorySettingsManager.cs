/*
 * Exposes what a settings flow runs on: navigation manager, event channel, accessory manager and
 * the found device as an AccessorySettingsFlowParameter.
 */
namespace Gandalf.Accessory.Settings.Interfaces
{
	#nullable enable

	using Gandalf.Accessory.Settings.Managers;
	using Gandalf.Accessory.Settings.Page.Base;
	using CyveZo.App.Accessory.Managers;
	using System.Threading.Tasks;

	public interface IAccessorySettingsManager
	{
		AccessorySettingsFlowNavigationManager FlowNavigationManager { get; }

		IAccessorySettingsFlowNavigationEvents FlowNavigationEvents { get; }

		IAccessoryManager AccessoryManager { get; }

		AccessorySettingsFlowParameter? FoundDevice { get; set; }

		/// <summary>
		/// Start takes the flow parameter rather than an IAccessoryDevice, unlike the pairing and
		/// firmware update managers.
		/// </summary>
		Task Start(AccessorySettingsFlowParameter accessoryDevice);
		Task Stop();
	}
}
