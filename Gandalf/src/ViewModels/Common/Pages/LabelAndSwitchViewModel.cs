/*
 * Pairs a text label with an on/off switch in one page row. The factory builds the label with
 * spaced body text, applies the caller's cell color and creates an enabled switch preset to the
 * given value. The parameterless constructor only sets the theme background. The factory's
 * initializer then overwrites that background with cellBgColor, because object initializers run
 * after the constructor.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class LabelAndSwitchViewModel : PageElementViewModel
    {
        public LabelAndSwitchViewModel()
        {
            // Gives a directly constructed row the theme background. Since BackgroundColor raises
            // no notification, this is the value a view binds to unless it is changed beforehand.
            this.BackgroundColor = SharedThemeManager.LightTheme.Background;
        }

        public static LabelAndSwitchViewModel CreateLabelAndSwitchViewModel(StringsIds optionText, GNColor cellBgColor, bool switchValue)
        {
            // The switch starts enabled with the given value and the brand color when on.
            return new LabelAndSwitchViewModel
                   {
                       Message = new LabelViewModel
                                 {
                                     FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeftSpaced,
                                     Text = optionText
                                 },
                       BackgroundColor = cellBgColor,
                       SwitchViewModel = new SwitchViewModel
                                         {
                                             Enabled = true,
                                             SelectedValue = switchValue,
                                             SelectedColor = SharedThemeManager.LightTheme.Brand
                                         }
                   };
        }

        /// <summary>
        /// Message and SwitchViewModel notify on every assignment, so replacing either after
        /// binding updates the view.
        /// </summary>
        private LabelViewModel message;
        public LabelViewModel Message
        {
            get => this.message;
            set
            {
                this.message = value;
                this.RaisePropertyChanged(nameof(this.Message));
            }
        }

        private SwitchViewModel switchViewModel;
        public SwitchViewModel SwitchViewModel
        {
            get => this.switchViewModel;
            set
            {
                this.switchViewModel = value;
                // Uses the expression form of RaisePropertyChanged; the effect matches the
                // nameof-based setters.
                this.RaisePropertyChanged(() => this.SwitchViewModel);
            }
        }

        /// <summary>
        /// Not notified, so set it before the element is bound.
        /// </summary>
        public GNColor BackgroundColor { get; set; }
    }
}
