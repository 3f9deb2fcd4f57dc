namespace CyveZo.App.HI
{
	/// <summary>
	/// Contract for encoding and decoding data exchanged with a platform.
	/// </summary>
	internal interface IDeEncoder
	{
		/// <summary>
		/// Gets or sets the debug hook.
		/// </summary>
		/// <value>The debug hook.</value>
		IHIPlatformDebugHook DebugHook
		{
			// Set on the encoder as well as on the platform so that debug sessions can replace
			// encryption and key lookup.
			get;
			// SetKeys resets the counters by default; pass resetCounters as false to change keys
			// while keeping the message sequence going.
			set;
		}

		/// <summary>
		/// Sets the keys used for decryption and encryption.
		/// </summary>
		/// <param name="decryptKey">Decrypt key.</param>
		/// <param name="encryptKey">Encrypt key.</param>
		/// <param name="resetCounters">Whether the counters should be reset.</param>
		void SetKeys( byte[] decryptKey, byte[] encryptKey, bool resetCounters = true );

		/// <summary>
		/// Encrypts the data.
		/// </summary>
		/// <param name="data">Data.</param>
		byte[] Encrypt( byte[] data );

		/// <summary>
		/// Decrypts the data.
		/// </summary>
		/// <param name="data">Data.</param>
		byte[] Decrypt( byte[] data );

		/// <summary>
		/// Gets the app base key.
		/// </summary>
		/// <returns>The app base key.</returns>
		/// <param name="version">Version.</param>
		/// <param name="index">Index.</param>
		byte[] GetAppBaseKey( int version, int index );
	}
}
