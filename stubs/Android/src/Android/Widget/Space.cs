// Stand-in for Mono.Android (not served): Android.Widget.Space, empty room between views.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    public sealed class Space : Views.View
    {
        public Space(Context context) : base(context)
        {
        }

        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
