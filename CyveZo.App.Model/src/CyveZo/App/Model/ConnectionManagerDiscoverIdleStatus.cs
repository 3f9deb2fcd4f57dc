/*
 * Discovery result: NotIdle while running, one success value, otherwise the failure reason.
 */
namespace CyveZo.App.Model
{
	public enum ConnectionManagerDiscoverIdleStatus
	{
		NotIdle,
		OkCompleteSystem,

		FailedBluetoothOff,
		FailedNoPairedHIs,
		FailedUnsupportedHIs,
		FailedTrustedBondAuthNotAccepted,
		FailedTrustedBondAuthBlocked,
		FailedHIsDisconnected,
		FailedUnexpectedError,
		FailedTimeout
	}
}
