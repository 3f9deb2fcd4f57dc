/*
 * Page element pairing a field name with its text. Its title and body styles default to the light
 * theme's toolbar-action and left body fonts.
 */
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Common;

namespace Gandalf.ROS
{
    public class ROSDetailsHeaderViewModel : PageElementViewModel
    {
        public string FieldName { get; set; }

        public string FieldText { get; set; }

        public FontStyle TitleStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveLeft;
        public FontStyle BodyStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.BodyLeft;
    }
}
