namespace Gandalf.Services.Tracking
{
	/// <summary>
	/// Tracks changes of the hearing instruments' state.
	/// </summary>
	public interface IHearingInstrumentTrackingService
	{
	}
}
