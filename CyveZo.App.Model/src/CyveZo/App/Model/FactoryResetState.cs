/*
 * Factory reset progress with explicit values; failure states are 224 and above.
 */
namespace CyveZo.App.Model
{
	public enum FactoryResetState
	{
		Idle = 0,
		FactoryResetStarted = 1,
		FactoryResetFinished = 16,
		FactoryResetFailed = 224,
		FactoryResetFailedCommandRejected = 225,
	    FactoryResetFailedHIBusy = 235
    }
}
