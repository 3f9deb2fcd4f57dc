/*
 * The current mix-in source of a hearing instrument; NoMixIn means none.
 */
namespace CyveZo.App.Model
{
	public enum HIMixInState
	{
		NoMixIn,
		LEConnected,
		BluetoothBridge,
		Sas,
		SpouseMic,
        LEBroadcast
    }
}
