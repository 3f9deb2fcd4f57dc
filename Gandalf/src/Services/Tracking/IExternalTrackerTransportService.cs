namespace Gandalf.Services.Tracking
{
	/// <summary>
	/// Sends the events stored by the external tracker on to the native tracker.
	/// </summary>
	public interface IExternalTrackerTransportService
	{
	}
}
