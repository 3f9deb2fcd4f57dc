// Stand-in for Mono.Android (not served): Android.Views.ViewStub, a place for a layout made later.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Inflating puts the layout's view in the stub's place in its parent, once.
    /// </summary>
    public sealed class ViewStub : View
    {
        public ViewStub(Context context) : base(context)
        {
            Visibility = ViewStates.Gone;
        }

        public ViewStub(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Visibility = ViewStates.Gone;
            if (attrs is XmlAttributeSet xml)
            {
                LayoutResource = Resources.Table.Resolve(xml.Android("layout"));
                InflatedId = xml.Android("inflatedId") != null ? Resources.Table.Resolve(xml.Android("inflatedId")) : NoId;
            }
        }

        public int LayoutResource { get; set; }

        public int InflatedId { get; set; } = NoId;

        /// <summary>
        /// Only this call inflates; the stub adds no Visibility handling, while Android's ViewStub
        /// also inflates when it is made Visible.
        /// </summary>
        public View Inflate()
        {
            if (!(Parent is ViewGroup parent))
            {
                throw new Java.Lang.IllegalStateException("ViewStub must have a non-null ViewGroup viewParent");
            }

            var view = LayoutInflater.From(Context).Inflate(LayoutResource, parent, false);
            if (InflatedId != NoId)
            {
                view.Id = InflatedId;
            }

            var index = parent.IndexOfChild(this);
            parent.RemoveViewAt(index);
            parent.AddView(view, index, LayoutParameters ?? view.LayoutParameters);
            return view;
        }
    }
}
