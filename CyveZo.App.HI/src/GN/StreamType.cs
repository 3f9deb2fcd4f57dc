namespace CyveZo.App.HI.GN
{
	/// <summary>
	/// Constants describing stream types for Binaural audio.
	/// </summary>
	public enum StreamType : int {
		/// <summary>
		/// Local microphone only
		/// </summary>
		NoMixIn = 0,

		/// <summary>
		/// Bluetooth LE connected audio
		/// </summary>
		LEConnected = 1,

		/// <summary>
		/// LE Broadcast audio
		/// </summary>
		LEBroadcast = 5,

		/// <summary>
		/// Classic Bluetooth A2DP audio
		/// </summary>
		BluetoothBridge = 2,

		/// <summary>
		/// Proprietary hearing Aid to Hearing Aid stream.
		/// </summary>
		Sas = 3,

		/// <summary>
		/// Microphone on spouse's hearing instruments
		/// </summary>
		SpouseMic = 4
	}
}
