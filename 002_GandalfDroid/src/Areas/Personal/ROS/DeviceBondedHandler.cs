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
            // Explicitly targets the system Settings Bluetooth screen by component name, so it
            // depends on the device shipping that exact component.
            Intent intent = new Intent("android.intent.action.MAIN", null);
            intent.AddCategory("android.intent.category.LAUNCHER");
            ComponentName component = new ComponentName("com.android.settings", "com.android.settings.bluetooth.BluetoothSettings");
            intent.SetComponent(component);
            // NewTask is required because the stored Context may not be an Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }
    }
}
