/*
 * Flags for the battery types present; test each type with HasFlag.
 */
using System;

namespace CyveZo.App.Model
{
	[Flags]
	public enum HearingSystemBatterySetup
	{
		NoBatteries = 0,
		RechargeableOnly = 0x1,
		NonRechargeableOnly = 0x2,
		MixedBatteryTypes = 0x3 // Rechargeable + NonRechargeable
	}
}
