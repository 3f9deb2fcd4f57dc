/*
 * Dialog view model used across the consent flow. It opens a progress dialog through newly
 * registered dialog arguments, and it can later rebuild itself in place as a result dialog with a
 * new title, message, buttons and completion handler before asking the view to refresh. The
 * rebuild wraps every close button so that a press runs the button's own command, closes the
 * dialog and then calls the completion handler. ShowSpinner starts true and keeps that value until
 * a rebuild sets it, by default to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Consent.States;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Consent.ViewModels
{
    public class ConsentDialogViewModel : DialogViewModel
    {
        bool showSpinner = true;

        public ConsentDialogViewModel()
        {
        }

        public IconViewModel SpinnerIcon
        {
            // A new icon object is created on every read of this property.
            get { return new IconViewModel { IconName = "spinner_medium", NormalColor = SharedThemeManager.LightTheme.Brand, IsIndeterminate = true }; }
        }

        /// <summary>
        /// The static ProgressDialog does not touch this instance; returning this lets callers keep
        /// a reference for a later BuildSuccesResponse.
        /// </summary>
        public ConsentDialogViewModel ShowProgressDialog(StringsIds title, StringsIds message, IEnumerable<DialogButtonViewModel> buttons, string uitestid = null)
        {
            ProgressDialog(title, message, buttons, uitestid);
            return this;
        }

        public void ShowDialogMessage(StringsIds title, StringsIds message, IEnumerable<DialogButtonViewModel> buttons, string uitestid = null)
        {
            ShowDialog(title, message, buttons, uitestid);
        }

        static void ProgressDialog(StringsIds title, StringsIds message, IEnumerable<DialogButtonViewModel> buttons, string uitestid = null)
        {
            // Null buttons are rejected before any arguments are registered.
            if (buttons == null)
                throw new ArgumentNullException(nameof(buttons));

            var arguments = CreateAndRegisterArguments();

            arguments.TitleViewModel = DialogViewModelInitArguments.CreateDefaultTitleViewModel(title);
            arguments.MessageViewModel = DialogViewModelInitArguments.CreateDefaultMessageViewModel(message);

            arguments.Buttons.AddRange(buttons);
            arguments.DialogUITestID = uitestid;
            // The dialog is opened by the id of the arguments registered above.
            ShowProgessDialog(arguments.Id);
        }

        public void BuildSuccesResponse(StringsIds title, StringsIds message, IEnumerable<DialogButtonViewModel> buttons, Action<DialogViewModel> completionHandler, bool showSpinner = false)
        {
            // The cast requires the runtime object to be a List<DialogButtonViewModel>; any other
            // IEnumerable throws InvalidCastException.
            ReloadViewProperties(title, message, (List<DialogButtonViewModel>)buttons, completionHandler);
            ShowSpinner = showSpinner;
            // The properties are all set before the refresh hint is passed on, so the refresh sees
            // the final values.
            ChangePresentation(new RefreshViewModelPresentationHint(this));
        }

        public void Close()
        {
            ChangePresentation(new MvxClosePresentationHint(this));
        }

        void ReloadViewProperties(StringsIds title, StringsIds message, List<DialogButtonViewModel> buttons, Action<DialogViewModel> completionHandler)
        {
            // Fresh default arguments supply every visual property, so anything set for the
            // earlier dialog is reset to the defaults.
            var arguments = new DialogViewModelInitArguments();
            arguments.FillDefaultArguments(title, message);
            Buttons = buttons;
            DisplayCloseIcon = arguments.DisplayCloseIcon;
            YOffset = arguments.YOffset;
            TitleViewModel = arguments.TitleViewModel;
            MessageViewModel = arguments.MessageViewModel;
            BackgroundColor = arguments.BackgroundColor;
            CornerRadius = arguments.CornerRadius;
            ShowCheckbox = arguments.ShowCheckbox;
            IsChecked = arguments.IsChecked;
            CheckboxLabel = arguments.CheckboxLabel;
            FinishedHandler = completionHandler;

            foreach (var closingButton in Buttons.Where(x => x.IsCloseButton))
            {
                // The original command is captured before Click is replaced; reading Click inside
                // the lambda instead would call the wrapper itself.
                var cmd = closingButton.Click;
                closingButton.Click = new MvxCommand(() =>
                {
                    cmd?.Execute();
                    Close(this);
                    // The completion handler runs only after Close has been called.
                    FinishedHandler?.Invoke(this);
                });
            }
        }


        public bool ShowSpinner
        {
            get => showSpinner;
            set
            {
                showSpinner = value;
                RaisePropertyChanged(() => ShowSpinner);
            }
        }
    }
}
