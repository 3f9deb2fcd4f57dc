namespace Gandalf.CommonPermissions
{
	/// <summary>
	/// Unknown is -1, so the zero default is FullAccuracy.
	/// </summary>
	public enum LocationAccuracy
	{
		Unknown = -1,
		//
		// Summary:
		//     Gets the most accurate location. Uses GPS.
		//
		// Remarks:
		//     WARNING: not suited for background updates, extra battery usage notice. Due to
		//     extra power usage by the GPS hardware, you may want to unsubscribe from this
		//     listener as soon as you can, such as in activity lifecycle which you control.
		FullAccuracy = 0,

		/// <summary>
		/// Reduced accuracy is the coarser option of the two.
		/// </summary>
		ReducedAccuracy = 1,
	}
}
