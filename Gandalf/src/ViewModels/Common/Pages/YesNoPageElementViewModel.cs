/*
 * Yes/no question element that also acts as a selectable item. SelectedAnswer holds all of its
 * state: null means unanswered, false means No and true means Yes. Each change swaps which shared
 * icon instance the No and Yes slots show, raises SelectedChanged, and sets BlocksNavigation so
 * the page cannot move on until an answer is given. IsSelected maps onto the answer, and the
 * generic subclass attaches a value to the element.
 */
using Common;

using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class YesNoPageElementViewModel : PageElementViewModel, ISelectableItemPageElement
    {
        private static readonly GNColor DeselectedColor = SharedThemeManager.LightTheme.Element;
        private static readonly GNColor SelectedColor = SharedThemeManager.LightTheme.Brand;
        private const string DeselectedImageName = "icon_dot_nudge_default_s";
        private const string SelectedImageName = "icon_dot_nudge_selected2_s";

        private IconViewModel noImage;
        private IconViewModel yesImage;

        /// <summary>
        /// Two icon instances are created in the text constructor and shared between the No and Yes
        /// slots; the slots swap references instead of building new icons.
        /// </summary>
        private IconViewModel deselectedImage;
        private IconViewModel selectedImage;

        private bool? selectedAnswer;

        private bool showLabels;
        private LabelViewModel noText;
        private LabelViewModel yesText;

        /// <summary>
        /// Starts out blocking navigation; this constructor builds no text, labels or icons.
        /// </summary>
        public YesNoPageElementViewModel()
        {
            this.BlocksNavigation = true;
        }

        public YesNoPageElementViewModel(StringsIds text)
        {
            this.Text = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                Text = text
            };

            this.deselectedImage = new IconViewModel {IconName = DeselectedImageName, NormalColor = DeselectedColor};
            this.selectedImage = new IconViewModel {IconName = SelectedImageName, NormalColor = SelectedColor};

            // Both answers start with the unselected dot.
            this.noImage = this.deselectedImage;
            this.yesImage = this.deselectedImage;

            // The answer labels use string ids from the resource table in the centered header
            // font.
            this.NoText = new LabelViewModel { FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter, Text = new StringsIds("ROSNewRsrLabelBeforeWeBeginLabelNo") };
            this.YesText = new LabelViewModel { FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter, Text = new StringsIds("ROSNewRsrLabelBeforeWeBeginLabelYes") };
        }

        public LabelViewModel Text { get; set; }

        public IconViewModel NoImage
        {
            get => this.noImage;
            set
            {
                this.noImage = value;
                this.RaisePropertyChanged(nameof(this.NoImage));
            }
        }

        public IconViewModel YesImage
        {
            get => this.yesImage;
            set
            {
                this.yesImage = value;
                this.RaisePropertyChanged(nameof(this.YesImage));
            }
        }

        public bool? SelectedAnswer
        {
            get => this.selectedAnswer;
            set
            {
                // Assigning the same answer again returns early, so no images change and no
                // SelectedChanged event fires.
                if (value == this.selectedAnswer)
                {
                    return;
                }

                this.selectedAnswer = value;
                // Example: setting false shows the selected dot under No and the unselected dot
                // under Yes; setting null puts both back to unselected.
                if (!this.selectedAnswer.HasValue)
                {
                    this.NoImage = this.deselectedImage;
                    this.YesImage = this.deselectedImage;
                }
                else if (this.selectedAnswer == false)
                {
                    this.NoImage = this.selectedImage;
                    this.YesImage = this.deselectedImage;
                }
                else
                {
                    this.NoImage = this.deselectedImage;
                    this.YesImage = this.selectedImage;
                }
                this.OnSelectedChanged();

                // Runs after SelectedChanged, so listeners see the new answer before the
                // navigation blocking updates.
                this.BlocksNavigation = !this.selectedAnswer.HasValue;
            }
        }

        public bool ShowLabels
        {
            get => this.showLabels;
            set
            {
                this.showLabels = value;
                this.RaisePropertyChanged(nameof(this.ShowLabels));
            }
        }

        public LabelViewModel NoText
        {
            get => this.noText;
            set
            {
                this.noText = value;
                this.RaisePropertyChanged(nameof(this.NoText));
            }
        }

        public LabelViewModel YesText
        {
            get => this.yesText;
            set
            {
                this.yesText = value;
                this.RaisePropertyChanged(nameof(this.YesText));
            }
        }

        #region Implementation of ISelectableItemPageElement

        public event System.EventHandler SelectedChanged;

        private void OnSelectedChanged()
        {
            this.SelectedChanged.Raise(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Selecting answers Yes and deselecting clears the answer to null; a No answer still
        /// counts as selected because it has a value.
        /// </summary>
        public bool IsSelected
        {
            get => this.SelectedAnswer.HasValue;
            set
            {
                if (value)
                {
                    this.SelectedAnswer = true;
                }
                else
                {
                    this.SelectedAnswer = null;
                }
            }
        }

        public bool ClearsSelectionOnSelect { get; set; }
        public PageElementViewModel PageElement => this;

        #endregion
    }

    /// <summary>
    /// Adds a value of type T carried with the yes/no answer; the text constructor stores it after
    /// the base has built the labels and icons.
    /// </summary>
    public class YesNoPageElementViewModel<T> : YesNoPageElementViewModel
    {
        public YesNoPageElementViewModel()
        {
        }

        public YesNoPageElementViewModel(StringsIds text, T value)
            : base(text)
        {
            this.Value = value;
        }

        public T Value { get; set; }
    }
}
