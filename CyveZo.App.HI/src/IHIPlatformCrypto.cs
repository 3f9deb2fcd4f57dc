namespace CyveZo.App.HI
{
	/// <summary>
	/// Contract for performing various en/decryption tasks.
	/// </summary>
	public interface IHIPlatformCrypto
	{
		/// <summary>
		/// The symmetric encryption of data.
		/// </summary>
		/// <param name="data">Data.</param>
		byte[] Encrypt( byte[] data );

		/// <summary>
		/// The symmetric decryption of data.
		/// </summary>
		/// <param name="data">Data.</param>
		byte[] Decrypt( byte[] data );
	}
}
