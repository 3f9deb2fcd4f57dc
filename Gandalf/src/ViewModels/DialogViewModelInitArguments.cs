/*
 * Carries everything a dialog needs from the code that opens it to the dialog view model.
 * CreateAndRegisterArguments gets a fresh instance from the state manager under a new Guid, and
 * the ShowDialog overloads fill it in. Only the Id travels through navigation; Init looks the
 * instance up by that Id, removes it and copies each property across. The static factories build
 * the themed title, message, checkbox label and buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels
{
    public class DialogViewModelInitArguments : INavigationStateManagerItem<Guid>
    {
        // Default dialog cornder radius and background color from mocks
        private const float DefaultCornerRadius = 3f;

        /// <summary>
        /// This is the key in the state manager. Init removes the entry after reading it, so each
        /// Id serves a single dialog.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Null leaves the position unset. ShowDialog assigns it only when the yOffset argument is
        /// not NaN.
        /// </summary>
        public float? YOffset { get; set; }

        public DialogPlacement? DialogPlacementValue { get; set; }

        public bool DisplayCloseIcon { get; set; }

        /// <summary>
        /// Starts empty so the button overloads can AddRange into it. FillDefaultArguments replaces
        /// the whole list.
        /// </summary>
        public List<DialogButtonViewModel> Buttons { get; set; } = new List<DialogButtonViewModel>();

        public LabelViewModel TitleViewModel { get; set; }

        public LabelViewModel MessageViewModel { get; set; }

        public GNColor BackgroundColor { get; set; } = CreateDefaultBackgroundColor();

        public float CornerRadius { get; set; } = DefaultCornerRadius;

        public bool ShowCheckbox { get; set; }

        public LabelViewModel CheckboxLabel { get; set; }

        public bool IsChecked { get; set; }

        public Action<DialogViewModel> CompletionHandler { get; set; }

        /// <summary>
        /// Defaults to false here. Init copies it over the view model's own default of true, so
        /// callers that never set it get false.
        /// </summary>
        public bool AndroidDismiss { get; set; }
        public GNOrientation Orientation { get; set; }
        public string DialogUITestID { get; set; }
        public IconViewModel Image { get; set; }

        public bool AddBackground { get; set; }

        /// <summary>
        /// Resets the buttons to a single OK close button and rebuilds the title, message, close
        /// icon, background and corner radius. The checkbox, the handler and the other fields keep
        /// their current values.
        /// </summary>
        public void FillDefaultArguments(StringsIds title, StringsIds message, bool displayCloseIcon = false)
        {
            Buttons = CreateDefaultButtons();
            TitleViewModel = CreateDefaultTitleViewModel(title);
            MessageViewModel = CreateDefaultMessageViewModel(message);
            DisplayCloseIcon = displayCloseIcon;
            BackgroundColor = CreateDefaultBackgroundColor();
            CornerRadius = DefaultCornerRadius;
        }

        public static DialogButtonViewModel CreateDefaultButton(StringsIds text, IMvxCommand cmd, bool isCloseButton = true)
        {
            return new DialogButtonViewModel
            {
                Label = new LabelViewModel() { Text = text, FontStyle = SharedThemeManager.LightTheme.FontStyles.Button2 }, // the alternative approach would be to set it in BindableButton.xml. Then we wouldn't have to take font config from theme. This would be more similar to how android manages the dialog button
                Click = cmd,
                IsCloseButton = isCloseButton
            };
        }

        public static DialogButtonViewModel CreateBoldButton(StringsIds text, IMvxCommand cmd, bool isCloseButton = true)
        {
            var button = CreateDefaultButton(text,cmd,isCloseButton);

            var font = SharedThemeManager.LightTheme.FontStyles.Button2;
            // Starts from the theme's Button2 font and sets its weight to bold before applying it
            // to the label.
            font.Weight = "Bold";

            button.Label.FontStyle = font;

            return button;
        }

        public static LabelViewModel CreateDefaultTitleViewModel(StringsIds title)
        {
            // The null-conditional means a null title gives a label with a null UITestID and null
            // text instead of throwing.
            return new LabelViewModel() { UITestID = title?.UITestID, Text = title, FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter };
        }

        public static LabelViewModel CreateDefaultMessageViewModel(StringsIds message)
        {
            return new LabelViewModel() { UITestID = message?.UITestID, Text = message, FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered };
        }

        public static LabelViewModel CreateDefaultCheckboxLabel(StringsIds text)
        {
            return new LabelViewModel() { Text = text, FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft };
        }

        private static List<DialogButtonViewModel> CreateDefaultButtons()
        {
            // A no-op command is enough here. The button is a close button, so Init wraps it and a
            // click still closes the dialog.
            var cmd = new MvxCommand(() => { });
            return new List<DialogButtonViewModel>()
            {
                CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), cmd)
            };
        }

        private static GNColor CreateDefaultBackgroundColor()
        {
            return SharedThemeManager.LightTheme.BackgroundDialog;
        }
    }
}
