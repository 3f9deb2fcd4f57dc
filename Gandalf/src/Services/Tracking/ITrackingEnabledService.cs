namespace Gandalf.Services.Tracking
{
	/// <summary>
	/// Keeps the native tracker switched on only while tracking is configured and accepted.
	/// </summary>
	public interface ITrackingEnabledService
	{
	}
}
