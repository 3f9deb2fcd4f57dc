/*
 * Bit flags combined with OR; None is zero, meaning no flag is set.
 */
using System;

namespace CyveZo.App.Model
{
	[Flags]
	public enum HICachedPropertyStrategy
	{
		None = 0,
		Fitting = 0x1,
		Firmware = 0x2,
		OnlyOnRequest = 0x4
	}
}
