/*
 * Drives the text chat screen of a live assistance call. Typed text is wrapped as a chat message,
 * sent as JSON over the call's chat data channel and added to the local list. Incoming payloads on
 * the same channel are deserialized and added to that list too. Each addition raises
 * ChatCollectionChanged. RealInit must run with a ChatParameter before the screen is closed,
 * because it loads the history, titles the header with the caller name, registers this instance in
 * the TAStateManager singleton and finds the LiveAssistanceViewModel that CloseViewModel later
 * marks as no longer showing chat.
 */
using Gandalf.OpenTok.SignalProtocol;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Gandalf.ViewModels.OpenTok
{
    public class ChatViewModel : BaseViewModel<ChatParameter>
    {
        #region fields

        /// <summary>
        /// Raised after every message is added, so the bound view can react to new messages without
        /// watching the collection.
        /// </summary>
        private MvxInteraction _chatCollectionChanged = new MvxInteraction();
        private ObservableCollection<ChatMessage> _chatMessages = new ObservableCollection<ChatMessage>();
        private string _chatMessage;
        private string _callerName = "Caller Name";

        private HeaderViewModel header;
        private readonly IVideoCallManager _videoCallManager;
        private LiveAssistanceViewModel _liveSupportViewModel;

        #endregion fields

        #region properties

        public IMvxCommand CloseViewCommand { get; private set; }
        public IMvxCommand SendMessageCommand { get; private set; }
        public IMvxInteraction ChatCollectionChanged { get { return _chatCollectionChanged; } }
        public ObservableCollection<ChatMessage> ChatMessages { get { return _chatMessages; } set { _chatMessages = value; RaisePropertyChanged(() => ChatMessages); } }

        public string ChatMessage
        {
            get { return _chatMessage; }
            // Refreshing the command here enables sending only while there is text; the null check
            // covers an assignment made before the command exists.
            set { SetProperty(ref _chatMessage, value); SendMessageCommand?.RaiseCanExecuteChanged(); }
        }

        public string CallerName
        {
            get { return _callerName; }
            set { _callerName = value; RaisePropertyChanged(() => CallerName); }
        }

        public HeaderViewModel HeaderViewModel
        {
            get { return header; }
            set { SetProperty(ref header, value); }
        }

        public string TypeMessagePlaceHolder
        {
            get { return Resources.Strings.LiveAssistanceMessageType; }
        }

        private IMessageReceiver _chatMessageReceiver { get; set; }

        #endregion properties

        #region ctor

        public ChatViewModel(IVideoCallManager videoCallManager)
        {
            CloseViewCommand = new MvxCommand(CloseViewModel);
            // The predicate rejects only null and empty text, so a message of only spaces can
            // still be sent.
            SendMessageCommand = new MvxCommand(OnSendChatMessage, () => { return !string.IsNullOrEmpty(ChatMessage); });
            _videoCallManager = videoCallManager ?? throw new ArgumentNullException(nameof(videoCallManager));

            HeaderViewModel = HeaderViewModelFactory.CreateHeader(
                    new StringsIds(),
                    ColorStyles.Light)
                .AddBackButton(() => CloseViewCommand.Execute());

            // One receiver bound to the chat channel serves both directions: it raises incoming
            // messages and carries outgoing ones in OnSendChatMessage. Subscription happens only
            // when MessageCentral is present; otherwise no incoming messages arrive.
            _chatMessageReceiver = new MessageReceiver(DataChannel.ChatMessage);
            _chatMessageReceiver.OnMessageReceived += ChatMessageReceiver_MessageReceived;
            _videoCallManager.MessageCentral?.Subscribe(_chatMessageReceiver);
        }

        #endregion ctor

        #region public methods

        protected override void RealInit(ChatParameter parameter)
        {
            // Copies the supplied history into a new collection, so later additions leave the
            // caller's list unchanged, and the setter notifies bindings that the collection was
            // replaced. A null ChatMessages list throws here.
            ChatMessages = new ObservableCollection<ChatMessage>(parameter.ChatMessages);
            CallerName = parameter.CallerName;

            HeaderViewModel.Title.Text = new StringsIds(UITestIDs.ChatTitle, CallerName);
            HeaderViewModel.Title.NormalColor = SharedThemeManager.LightTheme.TitleText;

            var _tAStateManager = MvvmCross.Platform.Mvx.GetSingleton<TAStateManager>();
            // Stores this instance in the entry for the chat id, where other view models can find
            // it through the shared state manager.
            _tAStateManager[parameter.ChatViewModel.Id].ViewModel = this;
            // The as cast yields null when the stored view model is not a LiveAssistanceViewModel;
            // CloseViewModel dereferences this field.
            _liveSupportViewModel = _tAStateManager[parameter.LiveAssistanceViewModel.Id].ViewModel as LiveAssistanceViewModel;
        }

        #endregion public methods

        #region protected methods

        private void OnSendChatMessage()
        {
            // Outgoing messages carry the sender "app", and the text is read before the input is
            // cleared.
            var chatMessage = new ChatMessage("app", ChatMessage);

            // Clearing the input also refreshes SendMessageCommand, which disables sending until
            // new text is typed.
            ChatMessage = string.Empty;

            // Skipped once CloseViewModel has set the receiver to null.
            _chatMessageReceiver?.Send(chatMessage.ToJson());

            ChatMessages.Add(chatMessage);

            _chatCollectionChanged.Raise();
        }

        private void ChatMessageReceiver_MessageReceived(string message)
        {
            // The cast expects the deserializer to return a ChatMessage for this channel; any
            // other type throws InvalidCastException.
            var chatMessage = (ChatMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.ChatMessage, message);
            // Incoming messages get the sender "fsw" whatever the payload held, which sets them
            // apart from local ones marked "app".
            chatMessage.Sender = "fsw";

            ChatMessages.Add(chatMessage);

            _chatCollectionChanged.Raise();
        }

        private void CloseViewModel()
        {
            if (_chatMessageReceiver != null)
            {
                // Detaching the handler and dropping the receiver stops incoming messages from
                // reaching this instance, and later sends do nothing.
                _chatMessageReceiver.OnMessageReceived -= ChatMessageReceiver_MessageReceived;
                _chatMessageReceiver = null;
            }

            ChatMessages.Clear();

            // Requires RealInit to have found the live assistance view model.
            _liveSupportViewModel.IsChatViewOpen = false;

            Close(this);
        }

        #endregion protected methods
    }

    /// <summary>
    /// Navigation payload for ChatViewModel. RealInit reads every property; the two arguments carry
    /// the id of this chat's own state entry and the id of the live assistance view model's entry.
    /// </summary>
    public class ChatParameter
    {
        public List<ChatMessage> ChatMessages { get; set; }

        public string CallerName { get; set; }

        public TAInitArguments ChatViewModel { get; set; }

        public TAInitArguments LiveAssistanceViewModel { get; set; }
    }
}
