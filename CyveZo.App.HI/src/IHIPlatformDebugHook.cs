namespace CyveZo.App.HI
{
	/// <summary>
	/// Hook for setting various debug session parameters like internal keys.
	/// </summary>
	public interface IHIPlatformDebugHook
	{
		/// <summary>
		/// Symmetric encryption of data.
		/// </summary>
		/// <param name="inArray">In array.</param>
		/// <param name="outArray">Out array.</param>
		void Encrypt( byte[] inArray, byte[] outArray );

		/// <summary>
		/// Symmetric decryption of data.
		/// </summary>
		/// <param name="inArray">In array.</param>
		/// <param name="outArray">Out array.</param>
		void Decrypt( byte[] inArray, byte[] outArray );

		/// <summary>
		/// Gets the App Key.
		/// </summary>
		/// <returns>The key.</returns>
		/// <param name="version">Version.</param>
		/// <param name="appIndex">App index.</param>
		/// <param name="suggestedKey">Suggested key.</param>
		byte[] AppKey( int version, int appIndex, byte[] suggestedKey );

		/// <summary>
		/// Transforms an HIID so it fits the conventions of the platform
		/// </summary>
		/// <returns>The modified HIID.</returns>
		/// <param name="hiid">Hiid.</param>
		byte[] HIIDTransform( byte[] hiid );
	}
}
