// Stand-in for the Android support library (not served): Android.Support.Design.Widget.BottomSheetDialog, a dialog that rises from the bottom.
using Android.Content;

namespace Android.Support.Design.Widget
{
    public class BottomSheetDialog : Android.App.Dialog
    {
        public BottomSheetDialog(Context context) : base(context)
        {
        }
    }
}
