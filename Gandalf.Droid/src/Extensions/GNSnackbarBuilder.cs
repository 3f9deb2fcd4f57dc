using Android.Support.Design.Widget;
using Android.Views;

namespace Gandalf.Droid.Extensions
{
    /// <summary>
    /// The app's look of a snackbar: the dark theme's background, raised by the given bottom
    /// margin above what covers the screen's bottom, named for the UI tests.
    /// </summary>
    public static class GNSnackbarBuilder
    {
        public static Snackbar SetupStyle(Snackbar snackbar, int bottomMargin, string uiTestId)
        {
            var view = snackbar.View;
            view.SetBackgroundColor(SharedThemeManager.DarkTheme.Background2.ToDroidColor());
            if (view.LayoutParameters is ViewGroup.MarginLayoutParams margins)
            {
                margins.BottomMargin = bottomMargin;
                view.LayoutParameters = margins;
            }

            view.SetTestIdentifier(uiTestId);
            return snackbar;
        }

        /// <summary>
        /// The snackbar takes the touches on it, so a swipe does not reach the dismissing parent.
        /// </summary>
        public static Snackbar DisableSwipeToDismiss(Snackbar snackbar)
        {
            snackbar.View.Touch += (sender, e) => e.Handled = true;
            return snackbar;
        }
    }
}
