namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Image placed on a card; CardColor fills the card and BackgroundColor the space around it.
    /// </summary>
    public class CardImagePageElementViewModel : ImagePageElementViewModel
    {
        private PelnoDor cardColor = SharedThemeManager.LightTheme.Background2;
        public PelnoDor CardColor
        {
            get => this.cardColor;
            set => this.SetProperty(ref this.cardColor, value, nameof(this.CardColor));
        }

        private PelnoDor backgroundColor = SharedThemeManager.LightTheme.Background;
        public PelnoDor BackgroundColor
        {
            get => this.backgroundColor;
            set => this.SetProperty(ref this.backgroundColor, value, nameof(this.BackgroundColor));
        }
    }
}
