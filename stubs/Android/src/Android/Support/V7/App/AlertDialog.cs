// Stand-in for the Android support library (not served): Android.Support.V7.App.AlertDialog, a dialog with a title, a message and buttons.
using Android.App;
using Android.Content;

namespace Android.Support.V7.App
{
    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }
    }
}
