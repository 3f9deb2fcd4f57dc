namespace Gandalf.ConnectionProgress
{
	/// <summary>
	/// Currently used by HorizonDeviceInstances
	/// </summary>
	public enum ConnectionStatus
	{
		/// <summary>
		/// NotAvailable is first and so the default status.
		/// </summary>
		NotAvailable,
		Connecting,
		ConnectionSucceeded,
		ConnectionProgress,
		ConnectionFailed
	}
}
