/*
 * Holds one chat row for a ChatMessage shown with the fromme layout and mirrors
 * FromHcpMessageViewHolder. Its constructor finds the card, tail and text views. It colors the
 * card and tail with the theme's Brand color and makes the text white. It then queues, through
 * DelayBind, a binding of the text view to the message's Message property, applied once the holder
 * gets a data context.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid.Areas.Personal.LiveSupport.ViewHolders
{
    public class FromMeMessageViewHolder : MvxRecyclerViewHolder
    {
        private CardView _fromMeMessageContainer;
        private CardView _fromMeMessageTail;
        private TextView _chatViewHolderFromMeMessageTextView;

        /// <summary>
        /// Used when the Android runtime wraps an existing Java object; it skips InitializeUi and
        /// InitializeBindings, so the view fields stay unset.
        /// </summary>
        protected FromMeMessageViewHolder(System.IntPtr handle, [GeneratedEnum] JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public FromMeMessageViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            InitializeUi(itemView);
            InitializeBindings();
        }

        private void InitializeBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FromMeMessageViewHolder, ChatMessage>();

                set.Bind(_chatViewHolderFromMeMessageTextView).To(vm => vm.Message);

                set.Apply();
            });
        }

        private void InitializeUi(View itemView)
        {
            _chatViewHolderFromMeMessageTextView = itemView.FindViewById<TextView>(Resource.Id.chatViewHolderFromMeMessageTextView);
            _fromMeMessageContainer = itemView.FindViewById<CardView>(Resource.Id.FromMeMessageContainer);
            _fromMeMessageTail = itemView.FindViewById<CardView>(Resource.Id.FromMeMessageTail);

            // Brand is read from SharedThemeManager.Theme only here, at construction, and nothing
            // in this class reapplies it. A holder that RecyclerView reuses keeps the color it was
            // built with.
            _fromMeMessageContainer.SetCardBackgroundColor(SharedThemeManager.Theme.Brand.ToAndroidColor());
            _fromMeMessageTail.SetCardBackgroundColor(SharedThemeManager.Theme.Brand.ToAndroidColor());

            _chatViewHolderFromMeMessageTextView.SetTextColor(new Android.Graphics.Color(255, 255, 255));
        }
    }
}
