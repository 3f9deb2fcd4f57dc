namespace BLE.HI.GN
{
	/// <summary>
	/// Representation for reporting current streaming status.
	/// </summary>
	public enum StreamStatusType: int {
		/// <summary>
		/// Module is idle and has no activity.
		/// </summary>
		Idle = 0,

		/// <summary>
		/// Binaural audio is currently searching for an initial link or another bud to survive after disconnect.
		/// </summary>
		Searching = 1,

		/// <summary>
		/// Binaural audio was unable to connect - timeout
		/// </summary>
		OutOfRange = 2,

		/// <summary>
		/// No source was found by Binaural audio
		/// </summary>
		NotFound = 3,

		/// <summary>
		/// Binaural audio is connected and streaming.
		/// </summary>
		Streaming = 4,

		/// <summary>
		/// No status available.
		/// </summary>
		Unknown = 5
	}
}
