/*
 * Page element holding one message string, styled by default with the light theme's left-aligned
 * body font.
 */
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Common;

namespace Gandalf.ROS
{
    public class ROSDetailsMessageViewModel : PageElementViewModel
    {
        public string Message { get; set; }

        public FontStyle MessageStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.BodyLeft;
    }
}
