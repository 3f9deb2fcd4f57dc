/*
 * Holds a footer disclaimer text, styled by default with the light theme's left-aligned body font.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS
{
    public class ROSDetailsFooterViewModel
    {
        public string DisclaimerMessage { get; set; }

        public FontStyle DisclaimerMessageStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.BodyLeft;
    }
}
