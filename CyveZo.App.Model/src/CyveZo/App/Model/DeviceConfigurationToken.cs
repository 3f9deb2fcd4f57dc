/*
 * Internal per-side configuration tokens; UC is an alias with HO's value, 2.
 */
using System;
using CyveZo.App.HI;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Model
{
	[Serializable]
	internal enum DeviceConfigurationToken
	{
		None = 0,
		// for left and right //
		HC = 1,
		HO = 2,
		NC = 3,
		NO = 4,
		LC = 5,
		LO = 6,
		UC = HO,
		EC = 7,
		EO = 8,
	}
}
