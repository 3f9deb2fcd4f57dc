/*
 * Extension that returns the fixed binding target name "TestIdentifier" for any view, ignoring the
 * view passed in.
 */
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Cross.Bindings
{
    public static class CustomAndroidPropertyBindingExtensions
    {
        public static string BindTestIdentifier(this View view)
        {
            return "TestIdentifier";
        }
    }
}
