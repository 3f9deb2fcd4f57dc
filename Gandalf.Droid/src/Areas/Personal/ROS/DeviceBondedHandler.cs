/*
 * Opens the system Bluetooth settings screen when asked to show bonded-device information,
 * starting it from the stored Context.
 */
using Android.Content;
using Gandalf.ROS.Common;

namespace Gandalf.Droid.Areas.Personal.ROS
{
    public class DeviceBondedHandler : IDeviceBondedHandler
    {
        private readonly Context _context;

        public DeviceBondedHandler(Context context)
        {
            _context = context;
        }

        public void ShowDeviceBondedInfo()
        {
            // Opens the system Bluetooth settings through the standard settings action.
            Intent intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            // NewTask lets the activity start even when the stored Context is not an Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }
    }
}
