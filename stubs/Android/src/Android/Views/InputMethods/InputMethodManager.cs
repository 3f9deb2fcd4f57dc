// Stand-in for Mono.Android (not served): Android.Views.InputMethods.InputMethodManager, the soft keyboard.

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}
