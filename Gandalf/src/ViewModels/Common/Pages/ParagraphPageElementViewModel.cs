/*
 * Wraps one label whose font style and text are chosen by the caller, placed on the theme
 * background by default; both can be reassigned, but only before binding takes effect.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ParagraphPageElementViewModel : PageElementViewModel
    {
        public ParagraphPageElementViewModel(StringsIds text, FontStyle style)
        {
            this.Text = new LabelViewModel
            {
                FontStyle = style,
                Text = text
            };
        }

        /// <summary>
        /// Plain properties; changes after construction are not announced.
        /// </summary>
        public LabelViewModel Text { get; set; }
        public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;
    }
}
