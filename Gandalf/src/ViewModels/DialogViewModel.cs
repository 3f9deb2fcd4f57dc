using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using MvvmCross.Platform;

namespace Gandalf.ViewModels
{
    using global::Common.Logging;

    /// <summary>
    /// Pop-up dialog whose settings arrive as a DialogViewModelInitArguments stored under a Guid,
    /// since navigation can only pass simple values.
    /// </summary>
    public class DialogViewModel : MvxViewModel
    {
        /// <summary>
        /// With BottomYOffset, the offsets the dialog is meant to use when YOffset is left null.
        /// </summary>
        public const float TopYOffset = 130.0f;
        public const float BottomYOffset = 296.0f;

        private float? _yOffset;
        private DialogPlacement? _dialogPlacementValue;
        private List<DialogButtonViewModel> _buttons;
        private bool _displayCloseIcon;
        private LabelViewModel _titleViewModel;
        private LabelViewModel _messageViewModel;
        private GNColor _backgroundColor;
        private float _cornerRadius;
        private bool _showCheckbox;
        private LabelViewModel _checkboxLabel;
        private bool _isChecked = false;
        private GNOrientation _orientation;
        private string _dialoguitestid;
        private IconViewModel _image;
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<DialogViewModel>();

        /// <summary>
        /// Called by navigation with the id that ShowDialog registered. The stored arguments are
        /// removed on first use, so a second Init with the same id gets the default dialog.
        /// </summary>
        public void Init(Guid argumentsId)
        {
            try
            {
                var argsStateManager = Mvx.GetSingleton<DialogViewModelStateManager>();
                DialogViewModelInitArguments args;

                if (argsStateManager.TryGetItem(argumentsId, out args))
                {
                    // Arguments are taken once; leaving them would keep their handlers and
                    // commands alive in the singleton.
                    argsStateManager.Remove(argumentsId);
                }
                else
                {
                    // Fallback on default values for backwards compatibility
                    args = new DialogViewModelInitArguments();
                    // Empty StringsIds give a dialog with default styling and a single OK button,
                    // so an unknown id still yields a dialog that can be closed.
                    args.FillDefaultArguments(new StringsIds(), new StringsIds());
                }

                Buttons = args.Buttons;
                DisplayCloseIcon = args.DisplayCloseIcon;
                YOffset = args.YOffset;
                DialogPlacementValue = args.DialogPlacementValue;
                TitleViewModel = args.TitleViewModel;
                MessageViewModel = args.MessageViewModel;
                BackgroundColor = args.BackgroundColor;
                CornerRadius = args.CornerRadius;
                ShowCheckbox = args.ShowCheckbox;
                IsChecked = args.IsChecked;
                CheckboxLabel = args.CheckboxLabel;
                FinishedHandler = args.CompletionHandler;
                AndroidDismiss = args.AndroidDismiss;
                Orientation = args.Orientation;
                DialogUITestID = args.DialogUITestID;
                Icon = args.Image;
                AddBackground = args.AddBackground;

                // Only one dialog is tracked; showing a second one replaces this reference, and
                // the static Close() then closes only the newer one.
                _currentContext = this;

                // We want to make sure the Dialog gets closed at some point; this way
                // the default behavior is to dismiss the dialog
                foreach (var button in Buttons.Where(x => x.IsCloseButton))
                {
                    // Captured before replacement so the caller's command still runs after the
                    // dialog closes.
                    var cmd = button.Click;
                    button.Click = new MvxCommand(() =>
                    {
                        // The dialog is closed before the caller's command, so a command that
                        // opens another dialog registers it after this one is gone. Non-close
                        // buttons are left as given and never close the dialog or call
                        // FinishedHandler.
                        Close(this);

                        // Cleared here so a later static Close() does not try to close this dialog
                        // again.
                        _currentContext = null;
                        cmd?.Execute();
                        Logger.Trace("Closing dialog with hash {0}", GetHashCode());
                        FinishedHandler?.Invoke(this);
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing state manager singleton, is rethrown with setup
                // hints and the cause kept as the inner exception.
                throw new Exception(
                    "Failed to init the DialogViewModel. Make sure you have registered a DialogViewModelStateManager singleton (e.g. in Setup.cs call Mvx.RegisterSingleton (() => new DialogViewModelStateManager ())). Also, if you have registered init arguments by id, make sure it is the same id you use in your ShowViewModel call.",
                    e);
            }
        }



        /// <summary>
        /// Null means no explicit offset was requested.
        /// </summary>
        public float? YOffset
        {
            get { return _yOffset; }
            set
            {
                _yOffset = value;
                RaisePropertyChanged("YOffset");
            }
        }

        public DialogPlacement? DialogPlacementValue
        {
            get { return _dialogPlacementValue; }
            set
            {
                _dialogPlacementValue = value;
                RaisePropertyChanged("DialogPlacementValue");
            }
        }

        public List<DialogButtonViewModel> Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                RaisePropertyChanged("Buttons");
            }
        }

        public bool DisplayCloseIcon
        {
            get { return _displayCloseIcon; }
            set
            {
                _displayCloseIcon = value;
                RaisePropertyChanged("DisplayCloseIcon");
            }
        }

        public LabelViewModel TitleViewModel
        {
            get { return _titleViewModel; }
            set
            {
                _titleViewModel = value;
                RaisePropertyChanged("TitleViewModel");
            }
        }

        public LabelViewModel MessageViewModel
        {
            get { return _messageViewModel; }
            set
            {
                _messageViewModel = value;
                RaisePropertyChanged("MessageViewModel");
            }
        }

        public GNColor BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        public float CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                RaisePropertyChanged("CornerRadius");
            }
        }

        public bool ShowCheckbox
        {
            get { return _showCheckbox; }
            set
            {
                SetProperty(ref _showCheckbox, value, "ShowCheckbox");
            }
        }

        public LabelViewModel CheckboxLabel
        {
            get { return _checkboxLabel; }
            set
            {
                SetProperty(ref _checkboxLabel, value, "CheckboxLabel");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetProperty(ref _isChecked, value, "IsChecked");
            }
        }

        private bool _androidDismiss = true;
        public bool AndroidDismiss
        {
            get { return _androidDismiss; }
            set
            {
                SetProperty(ref _androidDismiss, value, "AndroidDismiss");
            }
        }

        private bool _addBackground;
        public bool AddBackground
        {
            get { return _addBackground; }
            set
            {
                SetProperty(ref _addBackground, value, "AddBackground");
            }
        }


        public GNOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                SetProperty(ref _orientation, value, "Orientation");
            }
        }

        public string DialogUITestID
        {
            get { return _dialoguitestid; }
            set
            {
                SetProperty(ref _dialoguitestid, value, "DialogUITestID");
            }
        }

        public IconViewModel Icon
        {
            get { return _image; }
            set
            {
                SetProperty(ref _image, value, "Icon");
            }
        }

        #region Events

        /// <summary>
        /// Callback when the dialog closes
        /// </summary>
        [JsonIgnore]
        public Action<DialogViewModel> FinishedHandler { get; set; }

        /// <summary>
        /// Static, so it refers to the most recently initialised dialog across the whole app.
        /// </summary>
        private static DialogViewModel _currentContext;
        #endregion

        #region Init

        public DialogViewModel()
        {
        }

        #endregion

        #region static methods

        /// <summary>
        /// Allows for one-line code to show a dialog.
        /// Note: to have a multi-line message, use \n in the message string
        /// Note: the String.Format is working with Text strings. E.g. 'One, two {0}'
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <param name="yOffset">Specify the height of the Dialog defaults to 296</param>
        /// <param name="dPlacement">Specify the placement of the Dialog</param>
        /// <param name="checkboxText">Null will create no checkbox, any other string wil create a checkbox with that label</param>
        /// <param name="isChecked">This allows us to pre-select the dialog checkbox</param>
        /// <param name="completionHandler">Allows us to provide a callback for when the user as clicked an option</param>
        /// <param name="androidDismiss">Allows us to prevent the dialog from dismissing on Android. Then user has to actually push the button</param>
        /// <param name="image">An image which is displayed prior to the title and message of the dialog.</param>
        /// <param name="orientation">Layout orientation of the image, title, and message. Defaults to horizontal for backwards compatibility.</param>
        /// <param name="uitestid">This makes it possible to addapt automatic UI tests to some dialogs</param>
        /// <param name="addBackground">Adds a translucent 10% black background to be applied behind the dialog</param>
        public static void ShowDialog(StringsIds title, StringsIds message, float yOffset = float.NaN, DialogPlacement dPlacement = DialogPlacement.NotSet, StringsIds checkboxText = null, bool isChecked = false, Action<DialogViewModel> completionHandler = null, bool androidDismiss = true, IconViewModel image = null, GNOrientation orientation = GNOrientation.Horizontal, string uitestid = null, bool addBackground = false)
        {
            // Arguments must be registered before navigation, because Init looks them up by the id
            // passed in the request.
            var args = CreateAndRegisterArguments();
            args.FillDefaultArguments(title, message);
            args.CompletionHandler = completionHandler;
            args.AndroidDismiss = androidDismiss;
            args.Orientation = orientation;
            args.DialogUITestID = uitestid;
            args.Image = image;
            args.AddBackground = addBackground;

            // NaN is the marker for "not given", leaving YOffset null; any real number, including
            // 0, is applied.
            if (!float.IsNaN(yOffset))
                args.YOffset = yOffset;

            // NotSet leaves DialogPlacementValue null.
            if (dPlacement != DialogPlacement.NotSet)
                args.DialogPlacementValue = dPlacement;

            SetupCheckbox(checkboxText, isChecked, args);

            ShowDialog(args.Id);
        }

        /// <summary>
        /// Returns false when no dialog is tracked, for example after its close button was pressed
        /// or before any was shown.
        /// </summary>
        public static bool Close()
        {
            if (_currentContext == null)
                return false;

            _currentContext.Close(_currentContext);
            _currentContext = null;

            return true;
        }

        /// <summary>
        /// Allows for one-line code to show a dialog.
        /// This is the same as above but it allows the message to have {0} instead of specifying strings
        /// Note: the String.Format is working with Text strings. E.g. 'One, two {0}'
        /// </summary>
        /// <param name="orientation">Optional - specify Vertical to layout the title message, and image vertically</param>
        /// <param name="image">An image displayed prior to Title and Message of the dialog</param>
        /// <param name="uitestid">This makes it possible to addapt automatic UI tests to some dialogs</param>
        /// <param name="addBackground">Adds a translucent 10% black background to be applied behind the dialog</param>
        public static void ShowDialog(StringsIds title, StringsIds message, IEnumerable<DialogButtonViewModel> buttons, float yOffset = float.NaN, DialogPlacement dPlacement = DialogPlacement.NotSet, StringsIds checkboxText = null, bool isChecked = false, Action<DialogViewModel> completionHandler = null, bool androidDismiss = true, GNOrientation orientation = GNOrientation.Horizontal, string uitestid = null, IconViewModel image = null, bool addBackground = false)
        {
            // Checked before registering, so a null list does not leave unused arguments in the
            // state manager.
            if (buttons == null) throw new ArgumentNullException("buttons");

            var args = CreateAndRegisterArguments();
            args.TitleViewModel = DialogViewModelInitArguments.CreateDefaultTitleViewModel(title);
            args.MessageViewModel = DialogViewModelInitArguments.CreateDefaultMessageViewModel(message);
            // These arguments are not filled with defaults, so an empty buttons list yields a
            // dialog with no button; only Android dismissal could close it.
            args.Buttons.AddRange(buttons);
            args.CompletionHandler = completionHandler;
            args.AndroidDismiss = androidDismiss;
            args.Orientation = orientation;
            args.DialogUITestID = uitestid;
            args.Image = image;
            args.AddBackground = addBackground;

            if (!float.IsNaN(yOffset))
                args.YOffset = yOffset;

            if (dPlacement != DialogPlacement.NotSet)
                args.DialogPlacementValue = dPlacement;

            SetupCheckbox(checkboxText, isChecked, args);

            ShowDialog(args.Id);
        }

        /// <summary>
        /// Shows a dialog with 2 sided and not cancellable
        /// Note: to have a multi-line message, use \n in the message string
        /// Note: the String.Format is working with Text strings. E.g. 'One, two {0}'
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <param name="buttons">The buttons to be rendered with they cmd function and the text</param>
        /// <param name="uitestid">This makes it possible to addapt automatic UI tests to some dialogs</param>
        public static void ShowDialog(StringsIds title, StringsIds message,
            IEnumerable<DialogButtonViewModel> buttons, string uitestid = null)
        {
            // Checked before registering, so a null list does not leave unused arguments in the
            // state manager.
            if (buttons == null) throw new ArgumentNullException("buttons");

            // Nothing else is set here, so AndroidDismiss stays false and the dialog can only be
            // left through its buttons.
            var args = CreateAndRegisterArguments();
            args.TitleViewModel = DialogViewModelInitArguments.CreateDefaultTitleViewModel(title);
            args.MessageViewModel = DialogViewModelInitArguments.CreateDefaultMessageViewModel(message);
            args.Buttons.AddRange(buttons);
            args.DialogUITestID = uitestid;

            ShowDialog(args.Id);
        }

        /// <summary>
        /// Each call makes a fresh Guid, so simultaneous dialogs never share arguments.
        /// </summary>
        public static DialogViewModelInitArguments CreateAndRegisterArguments()
        {
            var stateManager = Mvx.GetSingleton<DialogViewModelStateManager>();
            return stateManager.StartNew(Guid.NewGuid());
        }

        protected static void ShowProgessDialog(Guid id)
        {           
            NavigationHelper.ShowViewModel<Consent.ViewModels.ConsentDialogViewModel>(new { argumentsId = id });
        }

        private static void ShowDialog(Guid id)
        {
            NavigationHelper.ShowViewModel<DialogViewModel>(new { argumentsId = id });
        }       

        private static void SetupCheckbox(StringsIds checkboxText, bool isChecked, DialogViewModelInitArguments args)
        {
            // A null or empty text means no checkbox; isChecked is then ignored.
            if (checkboxText != null && !string.IsNullOrEmpty(checkboxText.Text))
            {
                args.ShowCheckbox = true;
                args.CheckboxLabel = DialogViewModelInitArguments.CreateDefaultCheckboxLabel(checkboxText);
                args.IsChecked = isChecked;
            }
        }

        #endregion
    }
}
