/*
 * Shows a consent step's state in the wizard as its step icon. The constructor only passes the
 * starting icon name to the base WizardStepViewModel, and UpdateStepState later rewrites the
 * inherited Icon's name and color for each ConsentStepState.
 */
using Gandalf.ViewModels.Common;
using Model;

namespace Gandalf.Consent
{
    public class ConsentWizardStepViewModel : WizardStepViewModel
    {
        /// <summary>
        /// Only three icon names exist, so the five branches of UpdateStepState share them.
        /// </summary>
        private const string UnknownIconName = "progress_1";
        private const string AcceptedIconName = "icon_dot_check_box_xs";
        private const string DeclinedIconName = "icon_dot_denei_box_xs";

        #region ctor

        public ConsentWizardStepViewModel(string icon)
            : base(icon)
        {
        }

        #endregion

        #region Update Step state 

        /// <summary>
        /// Done reuses the unknown icon with the dialog element color. Unlisted states fall back to
        /// the unknown look.
        /// </summary>
        public void UpdateStepState(ConsentStepState state)
        {
            // Each branch sets both the name and the color, so no color from an earlier state
            // stays behind on the new icon.
            switch (state)
            {
                case ConsentStepState.Unknown:
                    Icon.IconName = UnknownIconName;
                    Icon.NormalColor = SharedThemeManager.LightTheme.Element;
                    break;
                case ConsentStepState.Declined:
                    Icon.IconName = DeclinedIconName;
                    Icon.NormalColor = SharedThemeManager.LightTheme.Brand;
                    break;
                case ConsentStepState.Accepted:
                    Icon.IconName = AcceptedIconName;
                    // Accepted is the only state colored from a fixed hex value rather than a
                    // SharedThemeManager color, so theme changes do not reach it.
                    Icon.NormalColor = GNColor.FromHex("77BB00");
                    break;
                case ConsentStepState.Done:
                    Icon.IconName = UnknownIconName;
                    Icon.NormalColor = SharedThemeManager.LightTheme.ElementDialog;
                    break;
                default:
                    Icon.IconName = UnknownIconName;
                    Icon.NormalColor = SharedThemeManager.LightTheme.Element;
                    break;
            }
        }

        #endregion
    }

}
