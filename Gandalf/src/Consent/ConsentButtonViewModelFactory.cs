/*
 * Builds the toolbar button for a consent step from the step's state. Declined and Accepted each
 * get their own icon, label and icon color, with the icon aligned left, and then both get the same
 * normal, pressed and disabled colors. Unknown yields null.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using Model;

namespace Gandalf.Consent
{
    public static class ConsentButtonViewModelFactory
    {
        /// <summary>
        /// Unknown, and any other state the switch does not handle, returns null, so callers must
        /// check the result before using it.
        /// </summary>
        public static ToolbarButtonViewModel Create(ConsentStepState state, IMvxCommand command)
        {
            ToolbarButtonViewModel button = null;

            switch (state)
            {
                case ConsentStepState.Declined:
                    button = ButtonViewModelFactory.CreateToolbarButton("icon_dot_denei_selected_m", new StringsIds("ConsentPopupToolbarItemDecline"), command, ColorStyles.Light, Alignment.Center);
                    button.Icon.NormalColor = SharedThemeManager.LightTheme.Alert;
                    button.IconHorizontalAlignment = Alignment.Left;
                    break;

                case ConsentStepState.Accepted:
                    button = ButtonViewModelFactory.CreateToolbarButton("icon_dot_check_selected_s", new StringsIds("ConsentPopupToolbarItemAgree"), command, ColorStyles.Light, Alignment.Center);
                    button.Icon.NormalColor = SharedThemeManager.LightTheme.Success;
                    button.IconHorizontalAlignment = Alignment.Left;
                    break;

                case ConsentStepState.Unknown:
                    break;
            }

            // The shared colors are set after the switch so both created buttons get them in one
            // place; the null check skips the Unknown case.
            if(button != null)
            {
                button.NormalColor = SharedThemeManager.LightTheme.Element;
                button.PressedColor = SharedThemeManager.LightTheme.Element;
                button.DisabledColor = GNColor.FromHex("#7b7b7b");
            }

            return button;
        }
    }

}
