/*
 * Loading page element holding a message string id and the font style it is shown in. The message
 * setter raises a change notification only when the new id differs by Equals.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class LoadingViewModel : PageElementViewModel
    {
        private StringsIds message;
        public StringsIds Message
        {
            get => this.message;
            set
            {
                if (!value.Equals(this.message))
                {
                    this.message = value;
                    this.RaisePropertyChanged(nameof(this.Message));
                }
            }
        }

        public FontStyle MessageStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.HeaderCenter;
    }
}
