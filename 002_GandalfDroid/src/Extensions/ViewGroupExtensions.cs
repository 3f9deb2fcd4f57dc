using Android.Content;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Extensions
{
    public static class ViewGroupExtensions
    {
        /// <summary>
        /// Creates a view of type T with the group's context and the given attributes (without
        /// attributes, with its context-only constructor where it has one), gives it the id (none
        /// for -1) and adds it as the group's last child.
        /// </summary>
        public static T InitAndAdd<T>(this ViewGroup viewGroup, int id = -1, IAttributeSet attrs = null) where T : View
        {
            var withAttributes = typeof(T).GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            var view = withAttributes != null && (attrs != null || typeof(T).GetConstructor(new[] { typeof(Context) }) == null)
                ? (T)withAttributes.Invoke(new object[] { viewGroup.Context, attrs })
                : (T)typeof(T).GetConstructor(new[] { typeof(Context) }).Invoke(new object[] { viewGroup.Context });
            if (id != -1)
            {
                view.Id = id;
            }

            viewGroup.AddView(view);
            return view;
        }
    }
}
