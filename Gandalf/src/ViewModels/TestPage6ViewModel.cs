/*
 * A test page's view model that keeps a caller name and three call-session strings (API key,
 * session ID, token) in bindable properties. It stores them as one JSON payload in user settings
 * and uses them to simulate an incoming VoIP call or to export a config text. On construction the
 * payload is read back, or the Default 1 values are applied and saved. A call can start at once,
 * after ten seconds, or once the app state manager reports the app inactive; the dialog and the
 * app-state handler share the _startCallWhenAppIsInactive flag to coordinate that last case. The
 * config text goes to the clipboard or, off iOS, into an email draft as an attached file.
 */
namespace Gandalf.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Classes;
    using global::Gandalf.Managers.VoipManager;
    using global::Gandalf.ViewModels.Common;
    using Model.Managers;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using Newtonsoft.Json;
    using Persistence;
    using Plugin.DeviceInfo;
    using Plugin.DeviceInfo.Abstractions;
    using Xamarin.Essentials;

    public class TestPage6ViewModel : MvxViewModel
    {
        /// <summary>
        /// Backing fields for the four bound values. Setters only store and notify; nothing is
        /// persisted until StoreValuesInTextfields runs, which the two Default commands do.
        /// </summary>
        private string _callerName;
        private string _openTokApiKey;
        private string _openTokSessionId;
        private string _openTokTokenId;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IAppStateManager _appStateManager;
        /// <summary>
        /// Set by the BG dialog button and cleared when the start-call dialog opens or when the
        /// handler consumes it, so one BG choice starts at most one call.
        /// </summary>
        private bool _startCallWhenAppIsInactive;
        /// <summary>
        /// User-setting key holding the whole payload as indented JSON.
        /// </summary>
        private const string _keyVoipPayload = "TestPage.LiveAssistance.VoipPayload";

        public MvxCommand OnDefault1 { get; private set; }

        public MvxCommand OnDefault2 { get; private set; }

        public MvxCommand OnDisplayInfo { get; private set; }

        public MvxCommand OnStartCall { get; private set; }

        public MvxCommand OnCreateOpenTokConfig { get; private set; }

        public MvxCommand OnLATestModeVisible { get; private set; }

        public string CallerName
        {
            get
            {
                return _callerName;
            }

            set
            {
                _callerName = value;
                RaisePropertyChanged(() => CallerName);
            }
        }

        public string OpenTokApiKey
        {
            get
            {
                return _openTokApiKey;
            }

            set
            {
                _openTokApiKey = value;
                RaisePropertyChanged(() => OpenTokApiKey);
            }
        }

        public string OpenTokSessionId
        {
            get
            {
                return _openTokSessionId;
            }

            set
            {
                _openTokSessionId = value;
                RaisePropertyChanged(() => OpenTokSessionId);
            }
        }

        public string OpenTokTokenId
        {
            get
            {
                return _openTokTokenId;
            }

            set
            {
                _openTokTokenId = value;
                RaisePropertyChanged(() => OpenTokTokenId);
            }
        }

        /// <summary>
        /// Read from settings on every access rather than cached, so it reflects the stored value
        /// after OnLATestModeVisible writes its negation.
        /// </summary>
        public bool LATestModeVisible => _persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible");

        public ButtonViewModel ReadMoreButton { get; set; }

        public MvxCommand ReadMoreLaunchCommand { get; set; }

        public TestPage6ViewModel(IPersistenceManager persistenceManager, IAppStateManager appStateManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException("persistenceManager");
            _appStateManager = appStateManager ?? throw new ArgumentNullException("appStateManager");
            // The handler runs on every app-state change but acts only when a background start is
            // pending.
            _appStateManager.AppStateChanged += _appStateManager_AppStateChanged;
            // Both Default commands set all four properties and then persist them, so the chosen
            // defaults survive the next construction.
            OnDefault1 = new MvxCommand((() => {
                CallerName = "Default 1";
                OpenTokApiKey = "OPENTOK_API_KEY";
                OpenTokSessionId = "OPENTOK_SESSION_ID";
                OpenTokTokenId = "OPENTOK_TOKEN_ID_1";
                StoreValuesInTextfields();
            }));
            OnDefault2 = new MvxCommand((() =>
            {
                CallerName = ("Default 2");
                OpenTokApiKey = "OPENTOK_API_KEY";
                OpenTokSessionId = ("OPENTOK_SESSION_ID");
                OpenTokTokenId = ("OPENTOK_TOKEN_ID_2");
                StoreValuesInTextfields();
            }));
            OnDisplayInfo = new MvxCommand((() =>
            {
                // A property that is null is concatenated as an empty string, leaving its heading
                // with a blank line below.
                var infoText = "Caller Name:\n" + CallerName + "\n\nOpenTok API Key:\n" + OpenTokApiKey + "\n\nOpenTok Session ID:\n" + OpenTokSessionId + "\n\nOpenTok Token ID:\n" + OpenTokTokenId;
                ShowDialogWithOkButton("OpenTok Info", infoText);
            }));
            OnStartCall = new MvxCommand((() =>
            {
                ShowStartCallDialog();
            }));
            OnCreateOpenTokConfig = new MvxCommand((() =>
            {
                ShowCreateOpenTokConfigDialog();
            }));
            OnLATestModeVisible = new MvxCommand((() => _persistenceManager.SetUserSetting("testSettings.la.testModeVisible", !LATestModeVisible)));
            // This must come after the commands are assigned, because with no stored payload it
            // executes OnDefault1, which would still be null earlier.
            InsertStoredValuesInTextfields();
        }

        public void StoreValuesInTextfields()
        {
            // The payload also carries HasVideo = true, which is written to settings but ignored
            // when read back.
            var payloadJson = JsonConvert.SerializeObject(GetVoipPayloadFromTextFields(), Formatting.Indented);
            _persistenceManager.SetUserSetting(_keyVoipPayload, payloadJson);
        }

        private void InsertStoredValuesInTextfields()
        {
            var storedPayload = _persistenceManager.GetUserSettingAsString(_keyVoipPayload);
            // With nothing stored yet (an empty setting), the Default 1 values are loaded. They are
            // also saved, so every later construction takes the stored branch.
            if (!string.IsNullOrEmpty(storedPayload))
            {
                // Only the four string fields are copied out; HasVideo is rebuilt as true whenever
                // a payload is made from the properties.
                var voipPayload = JsonConvert.DeserializeObject<VoipPayload>(storedPayload);
                CallerName = voipPayload.CallerName;
                OpenTokApiKey = voipPayload.ApiKey;
                OpenTokSessionId = voipPayload.SessionId;
                OpenTokTokenId = voipPayload.TokenId;
            }
            else
            {
                OnDefault1.Execute();
            }
        }

        private void _appStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            // For example, after BG is tapped the flag is true; a change while the app is still
            // active is ignored, and the first change to inactive clears the flag and starts the
            // call.
            if (!_startCallWhenAppIsInactive || _appStateManager.IsAppActive)
                return;
            _startCallWhenAppIsInactive = false;
            StartLiveAssistance();
        }

        private void ShowStartCallDialog()
        {
            // Discards a BG choice left over from an earlier dialog, so only a BG tap in this
            // dialog can arm a background start.
            _startCallWhenAppIsInactive = false;
            // BG only arms the flag; the call itself is started later by the app-state handler.
            var backgroundButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "BG"), new MvxCommand((() => _startCallWhenAppIsInactive = true)));
            var delayedButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "10 s"), new MvxCommand((() => StartLiveAssistance(10000))));
            var nowButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "Now"), new MvxCommand((() => StartLiveAssistance())));
            var cancelButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "Cancel"), new MvxCommand((() =>{})));
            // Buttons are passed in the order Cancel, 10 s, Now, BG.
            DialogViewModel.ShowDialog(new StringsIds(null, "Start Call"), new StringsIds(null, "Do you want to start Live Assistance with a delay?"), new List<DialogButtonViewModel>()
            {
                cancelButton,
                delayedButton,
                nowButton,
                backgroundButton
            }, uitestid: null);
        }

        private async Task StartLiveAssistance(int delay = 0)
        {
            // With the default of 0 the delay finishes at once; the 10 s button passes 10000
            // milliseconds.
            await Task.Delay(delay);
            // The properties are read after the delay, so edits made during the ten seconds end up
            // in the call.
            var voipCallInfo = new VoipCallInfo()
            {
                CallID = Guid.NewGuid().ToString(),
                Payload = GetVoipPayloadFromTextFields()
            };
            // The tester is resolved from the container at call time, not held by the view model.
            Mvx.Resolve<IVoipTester>().ReportIncomingCall(voipCallInfo);
        }

        private VoipPayload GetVoipPayloadFromTextFields()
        {
            // Builds a new payload from the current property values on each call; both persistence
            // and call start use it.
            return new VoipPayload()
            {
                ApiKey = OpenTokApiKey,
                SessionId = OpenTokSessionId,
                TokenId = OpenTokTokenId,
                HasVideo = true,
                CallerName = CallerName
            };
        }

        private string GetOpenTokConfigText()
        {
            // Three key=value lines with Token before SessionID, e.g. ApiKey A, token T and
            // session S give "ApiKey=A\nToken=T\nSessionID=S".
            return "ApiKey=" + OpenTokApiKey + "\nToken=" + OpenTokTokenId + "\nSessionID=" + OpenTokSessionId;
        }

        private void ShowDialogWithOkButton(string title, string body)
        {
            var buttonViewModel = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "OK"), new MvxCommand((() =>{})));
            DialogViewModel.ShowDialog(new StringsIds(null, title), new StringsIds(null, body), new List<DialogButtonViewModel>()
            {
              buttonViewModel
            }, uitestid: null);
        }

        private void ShowCreateOpenTokConfigDialog()
        {
            var messageButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "Msg"), new MvxCommand((() => ShareOpenTokConfigByMailOrOtherComposerAsync())));
            var clipboardButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "Clipboard"), new MvxCommand((() => ShareOpenTokConfigByClipboardAsync())));
            var cancelButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(null, "Cancel"), new MvxCommand((() =>{})));
            // On iOS only Cancel and Clipboard are offered; other platforms get Cancel, Msg and
            // Clipboard in that order.
            var buttons = new DialogButtonViewModel[] { cancelButton, clipboardButton };
            if (CrossDeviceInfo.Current.Platform != Platform.iOS)
                buttons = new DialogButtonViewModel[] { cancelButton, messageButton, clipboardButton };
            DialogViewModel.ShowDialog(new StringsIds(null, "Create OpenTok.config"), new StringsIds(null, "How do you want to share OpenTok.config?"), buttons, uitestid: null);
        }

        private async Task ShareOpenTokConfigByClipboardAsync()
        {
            await Clipboard.SetTextAsync(GetOpenTokConfigText());
        }

        private async Task ShareOpenTokConfigByMailOrOtherComposerAsync()
        {
            // The subject includes the caller name so drafts for different test callers can be
            // told apart.
            var subject = "OpenTok.config - " + CallerName;
            var body = "Please find attached file: OpenTok.Config.\n\nStep 1 - Place the file in your FSW folder, i.e.: C:\\Program Files (x86)\\CyveZo\\SmartFit\n\nStep 2 - Start Live Assistance call from FSW.\n\nStep 3 - Enter same OpenTok Api Key and Session ID, but a different Token ID on the phone.\n\nStep 4 - Start call on phone from Test Pages.\n";
            try
            {
                var emailMessage = new EmailMessage()
                {
                    Subject = subject,
                    Body = body
                };
                var fileName = "OpenTok.config";
                // The file has a fixed name in the app's cache directory and is attached by that
                // path.
                var path = Path.Combine(FileSystem.CacheDirectory, fileName);
                // The config is written before the attachment is added, so the draft attaches the
                // current values.
                Mvx.GetSingleton<IFileSystemAdapter>().WriteText(path, GetOpenTokConfigText());
                emailMessage.Attachments.Add(new EmailAttachment(path));
                // Opens the platform email composer with the subject, body and attachment.
                await Email.ComposeAsync(emailMessage);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
                ShowDialogWithOkButton("Error", "Feature is not supported on this device.");
            }
            catch (Exception)
            {
                // Some other exception occurred
                ShowDialogWithOkButton("Error", "Exception occurred.");
            }
        }
    }
}
