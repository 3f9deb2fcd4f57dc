/*
 * Builds the header row of a collapsible favorites section from light-theme values: an expandable
 * title, a leading icon, a down-arrow expand icon, a background used when collapsed, and an alert
 * error icon. ToggleExpandCommand is not assigned here, so it must be set from outside before the
 * header can toggle anything.
 */
using Gandalf.Utils;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionHeaderViewModel : SectionElementViewModel
    {
        public SectionHeaderViewModel() : base()
        {


            // The title starts in the caption header style, and that style's size is also the
            // expanded size. The collapsed size comes from the smart-button style. IsExpanded
            // starts false.
            this.Title = new ExpandLabelViewModel() {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft,
                NormalColor = SharedThemeManager.LightTheme.Element,
                ExpandTextSize = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft.Size,
                ShrinkTextSize = SharedThemeManager.LightTheme.FontStyles.SmartButtonLeft.Size,
                ExpandTextColor = SharedThemeManager.LightTheme.Element,
                ShrinkTextColor = SharedThemeManager.LightTheme.ElementDialog
            };
            this.Icon = new IconViewModel()
            {
                NormalColor = SharedThemeManager.LightTheme.Element
            };
            this.ExpandIcon = new IconViewModel()
            {
                IconName = "icon_arrow_down_m",
                NormalColor = SharedThemeManager.LightTheme.Element
            };

            CollapsedBorderBackground = new BorderBackgroundViewModel()
            {
                FillColor = SharedThemeManager.LightTheme.Background3,
                BorderColor = SharedThemeManager.LightTheme.Divider
            };

            ErrorIcon = new IconViewModel() { IconName = "icon_alert_outline_s", NormalColor = SharedThemeManager.LightTheme.Brand };
        }
        private bool _doAnimateErrorIcon = false;
        public ExpandLabelViewModel Title { get; set; }
        public IconViewModel Icon { get; set; }
        public IconViewModel ErrorIcon { get; set; }
        public IconViewModel ExpandIcon { get; set; }

        public ICommand ToggleExpandCommand { get; set; }
        public BorderBackgroundViewModel CollapsedBorderBackground { get; set; }
        /// <summary>
        /// Bindable flag for the error icon animation. It starts false and notifies only on change.
        /// </summary>
        public bool DoAnimateErrorIcon { get => _doAnimateErrorIcon; set => SetProperty(ref _doAnimateErrorIcon, value); }
    }
}
