/*
 * Shared view-model base for text entry page elements. It pairs a label for the entered text with
 * a placeholder label, plus tint, background and border styling. Both protected constructors go
 * through the two-argument one, which builds both labels in the light theme's left-aligned body
 * font and takes the colors from the same theme. Setting MaxLength also truncates text that is
 * already longer, so the limit covers text set before it as well as after. Every setter raises a
 * change notification so bound views refresh.
 */
using Common.Logging;

using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public abstract class BaseTextEntryPageElementViewModel : PageElementViewModel
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BaseTextEntryPageElementViewModel>();

        /// <summary>
        /// Starts with a default-constructed string id for the text and no template id.
        /// </summary>
        protected BaseTextEntryPageElementViewModel()
            : this(new StringsIds(), null)
        {
        }

        protected BaseTextEntryPageElementViewModel(StringsIds text, StringsIds templateText = null)
        {
            TextViewModel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                Text = text
            };
            TintColor = SharedThemeManager.LightTheme.Brand;
            this.TextBackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;
            this.TemplateText = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                Text = templateText
            };
        }

        private LabelViewModel textViewModel;
        public LabelViewModel TextViewModel
        {
            get => this.textViewModel;
            // Raises the notification on every assignment, even when the same label instance is
            // set again.
            set
            {
                this.textViewModel = value;
                this.RaisePropertyChanged(nameof(this.TextViewModel));
            }
        }

        private GNColor tintColor;

        public GNColor TintColor
        {
            get => this.tintColor;
            set
            {
                this.tintColor = value;
                this.RaisePropertyChanged(nameof(this.TintColor));
            }
        }

        private GNColor textBackgroundColor;

        public GNColor TextBackgroundColor
        {
            get => this.textBackgroundColor;
            set
            {
                this.textBackgroundColor = value;
                this.RaisePropertyChanged(nameof(this.TextBackgroundColor));
            }
        }

        private int? maxLength;
        public int? MaxLength
        {
            get => this.maxLength;
            set
            {
                this.SetProperty(ref this.maxLength, value, nameof(this.MaxLength));
                // Trims only when a limit is given and a label with text exists; setting the limit
                // back to null leaves the text unchanged. Example: 12 characters of text with
                // MaxLength 8 become the first 8 characters, and the old and new text are written
                // to the trace log.
                if (value.HasValue && this.TextViewModel != null && this.TextViewModel.Text != null)
                {
                    var textLength = this.TextViewModel.Text.Length;
                    var value1 = value;
                    if (textLength > value1.GetValueOrDefault() & value1.HasValue)
                    {
                        var oldValue = this.TextViewModel.Text;
                        this.TextViewModel.Text = oldValue.Substring(0, value.Value);

                        logger.Trace("Changing Text from {0} to {1}", oldValue, this.TextViewModel.Text);
                    }
                }
            }
        }

        private float borderWidth;
        public float BorderWidth
        {
            get => this.borderWidth;
            set => this.SetProperty(ref this.borderWidth, value, nameof(this.BorderWidth));
        }

        private LabelViewModel templateText;
        public LabelViewModel TemplateText
        {
            get => this.templateText;
            set => this.SetProperty(ref this.templateText, value, nameof(this.TemplateText));
        }
    }
}
