/*
 * Spinner page element whose tint starts as the light theme's brand color.
 */
namespace Gandalf.ViewModels.Common.Pages
{
    public class AnimatedSpinnerPageElementViewModel : PageElementViewModel
    {
        public GNColor TintColor { get; set; } = SharedThemeManager.LightTheme.Brand;
    }
}
