/*
 * Holds the settings for one nudging dialog from the moment they are registered until Init reads
 * them. Property initializers give each new instance an empty button list, dark-theme dialog and
 * button backgrounds, an image tint and a 4-unit corner radius. FillDefaultArguments replaces the
 * buttons, labels, image, close-icon flag, colours and radius in one step. The static factories
 * build the title, message and button view models that this class and
 * NudgingDialogBaseViewModel.ShowDialog both use.
 */
using System;
using System.Collections.Generic;
using Common;
using Gandalf.Classes;
using Gandalf.Nudging;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Nudging
{
    /// <summary>
    /// This class holds the data passed between the NudgingDialogViewModel - this data is setup before the UI is displayed and 
    ///  referenced as a _data variable to provide the correct UI display.
    /// </summary>
    public class NudgingDialogViewModelInitArguments : INavigationStateManagerItem<Guid>
    {
        private const float DefaultCornerRadius = 4f;

        /// <summary>
        /// ShowDialog returns this value, and Init looks the instance up by it.
        /// </summary>
        public Guid Id { get; set; }

        public List<NudgingDialogButtonViewModel> Buttons { get; set; } = new List<NudgingDialogButtonViewModel>();

        public bool DisplayCloseIcon { get; set; }

        public LabelViewModel TitleViewModel { get; set; }

        public NudgeDirection NudgeDirection { get; set; }

        public LabelViewModel MessageViewModel { get; set; }

        public TipType NudgingMessageType { get; set; }

        public NudgeRectangle[] NudgeRectangles { get; set; }

        public GNColor BackgroundColor { get; set; } = CreateDefaultBackgroundColor();

        /// <summary>
        /// Gets or sets the button background color.
        /// </summary>
        /// <value>The background color of the button.</value>
        public GNColor ButtonBackgroundColor { get; set; } = CreateDefaultButtonBackgroundColor();

        public string NudgingImage { get; set; }

        public GNColor ImageTintColor { get; set; } = SharedThemeManager.DarkTheme.Background3;

        public float CornerRadius { get; set; } = DefaultCornerRadius;

        /// <summary>
        /// Buttons is replaced, so buttons added before this call are lost. NudgeDirection,
        /// NudgeRectangles, NudgingMessageType and ImageTintColor are left untouched.
        /// </summary>
        public void FillDefaultArguments(StringsIds title, StringsIds message, string image = null, bool displayCloseIcon = false)
        {
            this.Buttons = CreateDefaultButtons();
            this.TitleViewModel = CreateDefaultTitleViewModel(title);
            this.MessageViewModel = CreateDefaultMessageViewModel(message);
            this.NudgingImage = image;
            this.DisplayCloseIcon = displayCloseIcon;
            this.BackgroundColor = CreateDefaultBackgroundColor();
            this.ButtonBackgroundColor = CreateDefaultButtonBackgroundColor();
            this.CornerRadius = DefaultCornerRadius;
        }

        /// <summary>
        /// Creates the default button used in the base NudgingDialogViewModel.
        /// </summary>
        public static NudgingDialogButtonViewModel CreateDefaultButton(StringsIds text, MvxCommand cmd, bool isCloseButton = true, bool Bold = false)
        {
            var fontStyle = SharedThemeManager.DarkTheme.FontStyles.SmartButtonActiveCenter;

            fontStyle.TextColor = SharedThemeManager.DarkTheme.ElementContrast;

            if (Bold)
            {
                fontStyle.Weight = "Bold";
            }

            return new NudgingDialogButtonViewModel
            {
                Label = new LabelViewModel
                {
                    Text = text,
                    FontStyle = fontStyle
                },
                Click = cmd,
                IsCloseButton = isCloseButton
            };
        }

        /// <summary>
        /// The title uses the centred header style in the contrast colour with a bold weight.
        /// </summary>
        public static LabelViewModel CreateDefaultTitleViewModel(StringsIds title)
        {
            var titleLabelFontStyle = SharedThemeManager.DarkTheme.FontStyles.HeaderCenter;
            titleLabelFontStyle.TextColor = SharedThemeManager.DarkTheme.ElementContrast;
            titleLabelFontStyle.Weight = "Bold";
            return new LabelViewModel
            {
                Text = title,
                FontStyle = titleLabelFontStyle
            };
        }

        /// <summary>
        /// The message uses the same style as the title but keeps the style's own weight.
        /// </summary>
        public static LabelViewModel CreateDefaultMessageViewModel(StringsIds message)
        {
            var textLabelFontStyle = SharedThemeManager.DarkTheme.FontStyles.HeaderCenter;
            textLabelFontStyle.TextColor = SharedThemeManager.DarkTheme.ElementContrast;
            return new LabelViewModel
            {
                Text = message,
                FontStyle = textLabelFontStyle
            };
        }

        /// <summary>
        /// Generates a colleciton of buttons used in the base NudgingDialogViewModel. The subclass NudgingDialogViewModel will use this default list and
        /// update the callbacks.
        /// </summary>
        /// <returns>The default buttons.</returns>
        private static List<NudgingDialogButtonViewModel> CreateDefaultButtons()
        {
            // The command is a no-op because Init adds the closing behaviour to close buttons; the
            // default OK button's only effect is to close the dialog.
            MvxCommand dummyCmd = new MvxCommand(() => { });
            bool isCloseBtn = true;

            var buttons = new List<NudgingDialogButtonViewModel>
            {
                CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), dummyCmd, isCloseBtn)
            };

            return buttons;
        }

        /// <summary>
        /// Used by both the property initializer and FillDefaultArguments, so a fresh instance and
        /// a reset one get the same colour.
        /// </summary>
        private static GNColor CreateDefaultBackgroundColor()
        {
            return SharedThemeManager.DarkTheme.BackgroundDialog2;
        }

        private static GNColor CreateDefaultButtonBackgroundColor()
        {
            return SharedThemeManager.DarkTheme.BackgroundDialog3;
        }
    }
}
