namespace Gandalf.Consent
{
	/// <summary>
	/// Chooses how consent is shown; Default hands the choice to the platform executor.
	/// </summary>
	public enum ConsentPresentationType
	{
		Default,    // Let the default platform implementation of IConsentCommandExecutor determine the presentation type.
		Dialog,     // Use the platform's default, native dialog control to inform the user. Default on Android to disable focus stealing.
		ViewModel   // Will popup a view inside the entry flow in the app. Cannot be used with iOS: How the hell does one use view models with popups that appear on app start?!
	}

	/// <summary>
	/// Decides when the consent grace period ends, with the current time passed in.
	/// </summary>
	public interface IConsentGracePeriodHandler
	{
		ConsentPresentationType PresentationType { get; }
		bool HasExpired(System.DateTime currentTime);
	}
}
