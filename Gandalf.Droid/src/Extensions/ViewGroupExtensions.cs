using Android.Content;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Extensions
{
    public static class ViewGroupExtensions
    {
        /// <summary>
        /// Creates a view of type T with the group's context and the given attributes (without
        /// attributes, through its constructor that takes only a context where it has one), gives
        /// it the id (none for -1) and adds it as the group's last child.
        /// </summary>
        public static T InitAndAdd<T>(this ViewGroup viewGroup, int id = -1, IAttributeSet attrs = null) where T : View
        {
            var plain = attrs == null ? typeof(T).GetConstructor(new[] { typeof(Context) }) : null;
            var view = plain != null
                ? (T)plain.Invoke(new object[] { viewGroup.Context })
                : (T)typeof(T).GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }).Invoke(new object[] { viewGroup.Context, attrs });
            if (id != -1)
            {
                view.Id = id;
            }

            viewGroup.AddView(view);
            return view;
        }
    }
}
