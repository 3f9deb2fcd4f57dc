// Stand-in for the Android support library (not served): Android.Support.Design.Widget.Snackbar, a short message at the bottom of the screen.
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// Keeps its message and whether it is shown; the host shows no screen.
    /// </summary>
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private Snackbar(View parent, string text, int duration)
        {
            View = new FrameLayout(parent.Context);
            Text = text;
            Duration = duration;
        }

        public View View { get; }

        public string Text { get; }

        public int Duration { get; }

        public bool IsShown { get; private set; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

        public void Show() => IsShown = true;

        public void Dismiss() => IsShown = false;
    }
}
