/*
 * Reports per-side battery level and charging state, whether charging is supported, and a home
 * screen disable state for charging. UpdateChargingStatusChanged signals updates; BootFromCharging
 * is the only settable member.
 */
namespace Gandalf.Managers
{
	using Gandalf.ViewModels;
	using System;

	public interface IChargingManager
	{
		HomeDisableStateEnum GetChargingHomeDisableState();

		BatteryLevel LeftBatteryLevel { get; }
		BatteryLevel RightBatteryLevel { get; }

		bool AnyCharging { get; }
		bool AllCharging { get; }

		bool BatteryChargingSupported { get; }

		bool RightSideIsCharging { get; }
		bool LeftSideIsCharging { get; }

		bool BootFromCharging { get; set; }

		event EventHandler UpdateChargingStatusChanged;
	}
}
