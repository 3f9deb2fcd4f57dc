/*
 * A button model that adds an icon, a label, a pressed color, a click command and border settings
 * to the selectable base. SetupColors takes the theme's button-style colors and pushes them into
 * the icon and label as well.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public class ButtonViewModel : UISelectorViewModel
    {
        public bool UseTintColor { get; set; }
        public IconViewModel Icon { get; set; }
        public LabelViewModel Label { get; set; }
        public GNColor PressedColor { get; set; }
        public IMvxCommand Click { get; set; }

        public bool TrailingIconPosition { get; set; }

        public bool ShowBorder { get; set; }
        public GNColor BorderColor { get; set; }
        public float BorderWidth { get; set; }
        public float BorderCornerRadius { get; set; }

        internal override void SetupColors()
        {
            var theme = Theme;

            NormalColor = theme.ButtonStyle.NormalColor;
            DisabledColor = theme.ButtonStyle.DisabledColor;
            SelectedColor = theme.ButtonStyle.SelectedColor;
            PressedColor = theme.ButtonStyle.PressedColor;

            // Icon and Label are optional. One assigned after this method ran keeps its own colors
            // until SetupColors runs again.
            if (Icon != null)
            {
                Icon.NormalColor = theme.ButtonStyle.NormalColor;
                Icon.DisabledColor = theme.ButtonStyle.DisabledColor;
                Icon.SelectedColor = theme.ButtonStyle.SelectedColor;
            }

            if (Label != null)
            {
                Label.NormalColor = theme.ButtonStyle.NormalColor;
                Label.DisabledColor = theme.ButtonStyle.DisabledColor;
                Label.SelectedColor = theme.ButtonStyle.SelectedColor;
            }

            // Sets only how the border looks. ShowBorder is left unchanged.
            BorderColor = Theme.Divider;
            BorderWidth = 1.0f;
            BorderCornerRadius = 3.0f;
        }
    }
}
