// Stand-in for Mono.Android (not served): Android.Views.InputMethods.InputMethodManager, the soft keyboard.
namespace Android.Views.InputMethods
{
    /// <summary>
    /// Keeps which view the keyboard is shown for.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public View ServedView { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            ServedView = view;
            return true;
        }
    }
}
