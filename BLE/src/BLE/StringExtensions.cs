/*
 * Extension that checks, case-insensitively by uppercasing both sides, whether a string contains
 * GNConstants.GNBluetoothMacOUI anywhere.
 */
using BLE;

namespace BLE
{
    public static class StringExtensions
    {
        public static bool IsGNMacOUI(this string btMacOUI)
        {
            return btMacOUI.ToUpperInvariant().Contains(GNConstants.GNBluetoothMacOUI.ToUpperInvariant());
        }
    }
}
