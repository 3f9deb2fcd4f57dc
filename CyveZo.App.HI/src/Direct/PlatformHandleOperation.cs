using System;

namespace CyveZo.App.HI.Direct
{
	/// <summary>
	/// Enum for specifying operations on a Platform Handle
	/// </summary>
	[Flags]
	public enum PlatformHandleOperation : int {
		/// <summary>
		/// Get data.
		/// </summary>
		Read = 0x00,
		/// <summary>
		/// Set data.
		/// </summary>
		Write = 0x01,
		/// <summary>
		/// Notify on changes to the underlying data.
		/// </summary>
		Notify = 0x02
	}
}
