// Stand-in for Mono.Android (not served): Android.Views.LayoutInflater, makes views from layouts.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// The host holds no compiled layouts: a layout inflates to a plain, empty frame.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new FrameLayout(Context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
            if (root == null || !attachToRoot)
            {
                return view;
            }

            root.AddView(view);
            return root;
        }
    }
}
