/*
 * Page element for a reboot animation. It holds a video clip name plus card and background colors
 * that default to the light theme's Background2 and Background. Each setter goes through
 * SetProperty, so bound views are notified.
 */
namespace Gandalf.ViewModels.Common.Pages
{
    public class RebootAnimationPageElementViewModel : PageElementViewModel
    {
        private string videoClip;
        public string VideoClip
        {
            get => this.videoClip;
            set => this.SetProperty(ref this.videoClip, value, nameof(this.VideoClip));
        }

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
