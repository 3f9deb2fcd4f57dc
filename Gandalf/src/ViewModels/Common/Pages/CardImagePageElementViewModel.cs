/*
 * Image page element drawn on a card, adding a card color and a surrounding background color.
 * These default to the light theme's Background2 and Background and notify bindings through
 * SetProperty.
 */
namespace Gandalf.ViewModels.Common.Pages
{
    public class CardImagePageElementViewModel : ImagePageElementViewModel
    {
        private GNColor cardColor = SharedThemeManager.LightTheme.Background2;
        public GNColor CardColor
        {
            get => this.cardColor;
            set => this.SetProperty(ref this.cardColor, value, nameof(this.CardColor));
        }

        private GNColor backgroundColor = SharedThemeManager.LightTheme.Background;
        public GNColor BackgroundColor
        {
            get => this.backgroundColor;
            set => this.SetProperty(ref this.backgroundColor, value, nameof(this.BackgroundColor));
        }
    }
}
