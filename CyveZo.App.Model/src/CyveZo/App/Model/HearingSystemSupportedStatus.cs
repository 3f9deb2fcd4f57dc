/*
 * Whether a hearing system is supported by an app; Undecided is the default value.
 */
namespace CyveZo.App.Model
{
	public enum HearingSystemSupportedStatus
	{
		Undecided,
		Supported,
		OnlySupportedByOtherApp,
		NotSupported,
		SupportedBySuggestedApp
	}
}
