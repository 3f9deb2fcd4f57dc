// Stand-in for Mono.Android (not served): Android.Views.WindowManagerLayoutParams, how a window is shown.
namespace Android.Views
{
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }

        public SoftInput SoftInputMode { get; set; }

        public GravityFlags Gravity { get; set; }

        /// <summary>
        /// Starts at 0 here; Android's layout params start it at 1.
        /// </summary>
        public float DimAmount { get; set; }

        public int WindowAnimations { get; set; }

        public float HorizontalMargin { get; set; }

        public float VerticalMargin { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
