/*
 * Runs a live-support chat screen that shows a ChatViewModel's header, message list and typed
 * text, and sends the user's send and close actions to that view model's commands. OnCreate sets
 * the layout, then InitializeUi finds the views, builds the adapter and attaches event handlers,
 * and only then does InitializeBindings bind those fields. The list scrolls to its newest message
 * when its layout changes and when the view model raises ChatCollectionChanged. Dispose detaches
 * every handler that InitializeUi attached.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.OpenTok;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using System;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    [Activity(Label = "LiveSupportChatActivity", Theme = "@style/LightTheme.LiveSupport")]
    public class LiveSupportChatActivity : GNBaseActivity<ChatViewModel>
    {
        HeaderControl _chatViewHeader;
        MvxRecyclerView _chatViewRecyclerView;
        ChatRecyclerViewAdapter _chatRecyclerViewAdapter;
        Android.Support.V7.Widget.CardView _chatViewMessageInputContainer;
        EditText _messageInput;
        Android.Support.V7.Widget.CardView _chatViewSendMessageButton;

        /// <summary>
        /// Makes Dispose run its unsubscribing and the base Dispose call only once, even if Dispose
        /// is called again.
        /// </summary>
        private bool _isDisposed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            this.SetContentView(Resource.Layout.live_support_chat_view);

            // This must come before InitializeBindings, because the binding set targets
            // _chatViewHeader, the adapter and _messageInput, and those stay null until this call
            // assigns them.
            InitializeUi();
            InitializeBindings();
        }

        void InitializeBindings()
        {
            var set = this.CreateBindingSet<LiveSupportChatActivity, ChatViewModel>();

            set.Bind(_chatViewHeader)
               .For(v => v.DataContext)
               .To(vm => vm.HeaderViewModel);

            set.Bind(_chatRecyclerViewAdapter)
               .For(v => v.ItemsSource)
               .To(vm => vm.ChatMessages);

            // With no For, the binding uses the EditText's default target property.
            // TriggerSendMessageCommand depends on this binding to find the typed text in
            // ViewModel.ChatMessage.
            set.Bind(_messageInput)
               .To(vm => vm.ChatMessage);

            set.Bind(_messageInput)
               .For(v => v.Hint)
               .To(vm => vm.TypeMessagePlaceHolder);

            set.Apply();
        }

        void InitializeUi()
        {
            _chatViewHeader = this.FindViewById<HeaderControl>(Resource.Id.chat_view_header);
            _chatViewRecyclerView = this.FindViewById<MvxRecyclerView>(Resource.Id.chat_view_recycler_view);
            _chatViewMessageInputContainer = this.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.chat_view_message_input_container);
            _messageInput = this.FindViewById<EditText>(Resource.Id.chat_view_message_input);
            _chatViewSendMessageButton = this.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.chat_view_send_message_button);

            // The adapter shares the activity's binding context so item views bind inside it. Its
            // ItemsSource is set later by the ChatMessages binding.
            _chatRecyclerViewAdapter = new ChatRecyclerViewAdapter((IMvxAndroidBindingContext)this.BindingContext);

            _chatViewRecyclerView.Adapter = _chatRecyclerViewAdapter;
            _chatViewRecyclerView.ItemTemplateSelector = new ChatRecyclerViewTemplateSelector();
            _chatViewRecyclerView.NestedScrollingEnabled = false;


            // The Scroller, scroll bar and ScrollingMovementMethod together let long message text
            // scroll vertically inside the input.
            _messageInput.SetScroller(new Scroller(this));
            _messageInput.VerticalScrollBarEnabled = true;
            _messageInput.MovementMethod = new ScrollingMovementMethod();
            _messageInput.SetTextColor(Android.Graphics.Color.Black);


            _chatViewMessageInputContainer.SetBackgroundColor(Android.Graphics.Color.White);

            // The send button's card is coloured with the shared theme's brand colour.
            var buttonColour = SharedThemeManager.Theme.Brand.ToAndroidColor(-1);

            _chatViewSendMessageButton.SetCardBackgroundColor(buttonColour);


            _messageInput.KeyPress += MessageInput_KeyPress;
            _chatViewSendMessageButton.Click += ChatViewSendMessageButton_Click;
            _chatViewRecyclerView.LayoutChange += ChatViewRecyclerView_LayoutChange;

            // ViewModel must already be set at this point. Dispose removes this subscription
            // again.
            ViewModel.ChatCollectionChanged.Requested += ChatCollectionChanged_Requested;

            // Assigning the value replaces all other UI flags and leaves only the light status
            // bar, which draws dark status-bar icons.
            this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
        }

        /// <summary>
        /// Keeps the newest message in view. With 5 messages, 5 &gt; 0, so the list scrolls to
        /// index 4. An empty or null list is skipped.
        /// </summary>
        void ChatViewRecyclerView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            if (ViewModel?.ChatMessages?.Count > 0)
                _chatViewRecyclerView.SmoothScrollToPosition(ViewModel.ChatMessages.Count - 1);
        }

        /// <summary>
        /// Enter and Back act only on the Down action, so the Up event from the same press does not
        /// fire the command a second time. Both return before e.Handled is set to false, while
        /// every other key is marked unhandled so the EditText still processes it.
        /// </summary>
        void MessageInput_KeyPress(object sender, View.KeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Enter)
            {
                if (e.Event.Action == KeyEventActions.Down)
                    TriggerSendMessageCommand();

                return;
            }

            if (e.KeyCode == Keycode.Back)
            {
                if (e.Event.Action == KeyEventActions.Down)
                    ViewModel.CloseViewCommand.Execute();

                return;
            }

            e.Handled = false;
        }

        void ChatCollectionChanged_Requested(object sender, EventArgs e)
        {
            // As in the layout handler, an empty or null list is skipped so -1 is never passed.
            if (ViewModel?.ChatMessages?.Count > 0)
                _chatViewRecyclerView.SmoothScrollToPosition(ViewModel.ChatMessages.Count - 1);
        }

        void ChatViewSendMessageButton_Click(object sender, EventArgs e)
        {
            TriggerSendMessageCommand();
        }

        /// <summary>
        /// Shared by the Enter key and the send button. Empty, null or whitespace-only text such as
        /// "   " never runs SendMessageCommand.
        /// </summary>
        void TriggerSendMessageCommand()
        {
            if (!string.IsNullOrWhiteSpace(ViewModel.ChatMessage))
                ViewModel.SendMessageCommand.Execute();
        }

        public override void OnBackPressed()
        {
            // The close command runs before the base class handles the back press.
            ViewModel.CloseViewCommand.Execute();

            base.OnBackPressed();
        }

        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (_messageInput != null)
                _messageInput.KeyPress -= MessageInput_KeyPress;

            if (_chatViewSendMessageButton != null)
                _chatViewSendMessageButton.Click -= ChatViewSendMessageButton_Click;

            if (_chatViewRecyclerView != null)
                _chatViewRecyclerView.LayoutChange -= ChatViewRecyclerView_LayoutChange;

            // ViewModel may be null when the activity is disposed, so the null-conditional check
            // avoids a null dereference.
            if (ViewModel?.ChatCollectionChanged != null)
                ViewModel.ChatCollectionChanged.Requested -= ChatCollectionChanged_Requested;

            _isDisposed = true;

            base.Dispose(disposing);
        }
    }
}
