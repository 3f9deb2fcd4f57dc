/*
 * Holds one chat row for a ChatMessage shown with the fromhcp layout. The public constructor first
 * looks up the card, tail and text views and paints them with a white card and tail and black
 * text. It then queues a binding of the text view to the message's Message property. DelayBind
 * applies that binding once the holder has a data context, not in the constructor.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid.Areas.Personal.LiveSupport.ViewHolders
{
    public class FromHcpMessageViewHolder : MvxRecyclerViewHolder
    {
        private CardView _fromHcpMessageContainer;
        private CardView _fromHcpMessageTail;
        private TextView _chatViewHolderFromHcpMessageTextView;

        /// <summary>
        /// Used when the Android runtime wraps an existing Java object; it skips InitializeUi and
        /// InitializeBindings, so the view fields stay unset.
        /// </summary>
        protected FromHcpMessageViewHolder(System.IntPtr handle, [GeneratedEnum] JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public FromHcpMessageViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            InitializeUi(itemView);
            InitializeBindings();
        }

        private void InitializeBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FromHcpMessageViewHolder, ChatMessage>();

                set.Bind(_chatViewHolderFromHcpMessageTextView).To(vm => vm.Message);

                set.Apply();
            });
        }

        private void InitializeUi(View itemView)
        {
            // All three ids must exist in the inflated layout, or a field stays null and the color
            // calls below throw.
            _chatViewHolderFromHcpMessageTextView = itemView.FindViewById<TextView>(Resource.Id.chatViewHolderFromHcpMessageTextView);
            _fromHcpMessageContainer = itemView.FindViewById<CardView>(Resource.Id.FromHcpMessageContainer);
            _fromHcpMessageTail = itemView.FindViewById<CardView>(Resource.Id.FromHcpMessageTail);

            _fromHcpMessageContainer.SetCardBackgroundColor(new Android.Graphics.Color(255, 255, 255));
            _fromHcpMessageTail.SetCardBackgroundColor(new Android.Graphics.Color(255, 255, 255));

            _chatViewHolderFromHcpMessageTextView.SetTextColor(new Android.Graphics.Color(0, 0, 0));
        }
    }
}
