/*
 * Why discovery stopped early; NotAborted is the default value.
 */
namespace CyveZo.App.Model
{
	public enum DiscoveryAbortReason
	{
		NotAborted,
		TrustedBond,
		SecurityStatus,
		ProductInformation,
		Firmware,
		HearingSystemConfiguration,
		Disconnected,
		Timeout,
		Other
	}
}
