// Stand-in for Mono.Android (not served): Android.Views.Window, the frame that holds an activity's views.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// The decor view holds the content frame (id android.R.id.content) into which the activity's
    /// content view goes. While it is attached, the window measures and lays it out on the main
    /// thread to the screen's size, when it is attached and after a view in it asks for a layout.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            DecorView = new Decor(context);
            ContentParent = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            ((FrameLayout)DecorView).AddView(ContentParent, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public Context Context { get; }

        public View DecorView { get; }

        internal ViewGroup ContentParent { get; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        public View FindViewById(int id) => DecorView.FindViewById(id);

        public Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }

        public int StatusBarColor { get; private set; }

        public int NavigationBarColor { get; private set; }

        public bool RequestFeature(WindowFeatures featureId) => true;

        public void SetBackgroundDrawable(Graphics.Drawables.Drawable drawable) => BackgroundDrawable = drawable;

        public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;

        public void SetNavigationBarColor(Graphics.Color color) => NavigationBarColor = color;
    }

    /// <summary>
    /// The root of a window's views: one traversal (measure and layout) is queued at a time, and
    /// a request made during a traversal is met by it.
    /// </summary>
    internal sealed class Decor : FrameLayout
    {
        private bool _queued;
        private bool _traversing;

        public Decor(Context context) : base(context)
        {
        }

        public override void RequestLayout()
        {
            base.RequestLayout();
            Schedule();
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            Schedule();
        }

        private void Schedule()
        {
            if (_queued || _traversing || !IsAttachedToWindow)
            {
                return;
            }

            _queued = true;
            Post(Traverse);
        }

        private void Traverse()
        {
            _queued = false;
            if (!IsAttachedToWindow)
            {
                return;
            }

            _traversing = true;
            try
            {
                var metrics = Resources.DisplayMetrics;
                Measure(MeasureSpec.MakeMeasureSpec(metrics.WidthPixels, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(metrics.HeightPixels, MeasureSpecMode.Exactly));
                Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
            }
            finally
            {
                _traversing = false;
            }
        }
    }
}
