namespace CyveZo.App.HI.GN
{
	/// <summary>
	/// A class for defining the streaming balance status
	/// </summary>
	public enum StreamingBalanceStatus {
		/// <summary>
		/// Keep searching (-outside range or no phone)
		/// </summary>
		StreamNotAvailable = 0x00,

		/// <summary>
		/// Searching (-inside range)
		/// </summary>
		StreamSearching = 0x01,

		/// <summary>
		/// Stream not connected (-inside range)
		/// </summary>
		StreamNotConnected = 0x02,

		/// <summary>
		/// Connected.. stop searching
		/// </summary>
		StreamConnected = 0x03
	}
}
