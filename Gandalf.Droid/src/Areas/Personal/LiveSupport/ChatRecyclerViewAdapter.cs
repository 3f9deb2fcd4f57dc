/*
 * Turns each chat row's view type into a bound view holder for a RecyclerView. The view type is a
 * layout resource id, as returned by ChatRecyclerViewTemplateSelector, so one number picks both
 * the inflated layout and the holder class.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Gandalf.Droid.Areas.Personal.LiveSupport.ViewHolders;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    public class ChatRecyclerViewAdapter : MvxRecyclerAdapter
    {
        public ChatRecyclerViewAdapter(System.IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public ChatRecyclerViewAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext) { }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each row gets its own binding context that shares the adapter's layout inflater, so
            // a holder's bindings follow only its own item.
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, itemBindingContext);

            switch (viewType)
            {
                case Resource.Layout.item_chat_fromhcp:
                    return new FromHcpMessageViewHolder(itemView, itemBindingContext);
                case Resource.Layout.item_chat_fromme:
                    return new FromMeMessageViewHolder(itemView, itemBindingContext);
                default:
                    // Any layout id other than the two chat layouts fails here, so a new message
                    // layout needs a case in both this switch and the selector.
                    throw new System.ArgumentOutOfRangeException(nameof(viewType), "Undefined view type!");
            }
        }
    }
}
