/*
 * Holds the color and thickness of a page divider as two notifying properties; both setters raise
 * a change notification on every assignment, even when the new value equals the old one, so a
 * bound view always refreshes.
 */
namespace Gandalf.ViewModels.Common.Pages
{
    public class DividerPageElementViewModel : PageElementViewModel
    {
        /// <summary>
        /// Defaults make a one-unit line in the theme's element color.
        /// </summary>
        private GNColor backgroundColor = SharedThemeManager.LightTheme.Element;
        private float height = 1;

        public GNColor BackgroundColor
        {
            get => this.backgroundColor;
            set
            {
                this.backgroundColor = value;
                this.RaisePropertyChanged(nameof(this.BackgroundColor));
            }
        }

        public float Height
        {
            get => this.height;
            set
            {
                this.height = value;
                this.RaisePropertyChanged(nameof(this.Height));
            }
        }
    }
}
