namespace CyveZo.App.HI {
	// delegates
	/// <summary>
	/// Notifies error in message integrity check
	/// </summary>
	/// <param name="platform">Platform triggering this tick</param>
	public delegate void MessageIntegrityCheckError( IHIPlatform platform );
}
