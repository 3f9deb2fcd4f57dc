using System.Threading.Tasks;

namespace H.Interfaces
{
    public interface IMobilePlatformHelper
    {
        /// <summary>
        /// Whether the platform lets the app ask the user to turn on Bluetooth.
        /// </summary>
        bool CanRequestTurnOnBluetooth();

        /// <summary>
        /// Helpers that exist only on Android, nested inside the general helper.
        /// </summary>
        public interface IDroidMobilePlatformHelper
        {
            Task RequestTurnOnLocationServiceAsync();

            /// <summary>
            /// Activate Bluetooth.
            /// If the user has to be asked - the true is returned and the app should be inactive until onResume
            /// if no request was needed - then false is returned and the app can continue
            /// </summary>
            Task<bool> RequestTurnOnBluetoothService();

            void StopDroidLocationForegroundService();

            void ShutDownApplication();
        }
    }
}
