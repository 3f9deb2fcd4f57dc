/*
 * Builds a selectable choice row made of a text label and a dot icon, where the shown icon follows
 * the selection state. Icon has no storage of its own: it picks SelectedIcon or DeSelectedIcon
 * from IsSelected, and OnSelectedChanged raises its change notification so bindings refresh. The
 * text constructor and CreateDefaultWithText both fill the label and the two icons. They differ in
 * the selected icon name and in whether change notifications are raised. The generic subclass adds
 * a typed view over the inherited SelectedValue.
 */
using Gandalf.Classes;


namespace Gandalf.ViewModels.Common.Pages
{
    public class ChoicePageElementViewModel : SelectableItemPageElementBase
    {

        private IconViewModel selectedIcon;
        private IconViewModel deSelectedIcon;

        private LabelViewModel text;

        /// <summary>
        /// Both colors are static readonly, so they are read from the light theme once, when the
        /// type is first used, and every instance shares them.
        /// </summary>
        private static readonly GNColor DeselectedColor = SharedThemeManager.LightTheme.Element;
        private static readonly GNColor SelectedColor = SharedThemeManager.LightTheme.Brand;

        /// <summary>
        /// Leaves the label and both icons null, so Icon returns null until they are assigned.
        /// </summary>
        public ChoicePageElementViewModel()
        {
        }

        /// <summary>
        /// Runs the parameterless constructor first and then assigns through the property setters,
        /// so each assignment raises a change notification.
        /// </summary>
        public ChoicePageElementViewModel(StringsIds text) : this()
        {
            // The returned color is discarded, so this call has no effect on the element.
            GNColor.FromHex("6d6d72");

            Text = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                Text = text,
            };

            SelectedIcon = new IconViewModel
            {
                IconName = "icon_dot_nudge_selected2_s",
                NormalColor = SelectedColor
            };


            DeSelectedIcon = new IconViewModel
            {
                IconName = "icon_dot_nudge_default_s",
                NormalColor = DeselectedColor
            };
        }

        public static ChoicePageElementViewModel CreateDefaultWithText(StringsIds text)
        {
            // Assigns the backing fields directly, which skips the change notifications raised by
            // the property setters.
            return new ChoicePageElementViewModel
            {
                text = new LabelViewModel
                {
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                    Text = text,
                },

                selectedIcon = new IconViewModel
                {
                    IconName = "icon_dot_nudge_full_s",
                    NormalColor = SelectedColor
                },

                deSelectedIcon = new IconViewModel
                {
                    IconName = "icon_dot_nudge_default_s",
                    NormalColor = DeselectedColor
                }
            };
        }

        protected override void OnSelectedChanged()
        {
            base.OnSelectedChanged();
            //Notify icon changed based on selection.
            RaisePropertyChanged(nameof(Icon));
        }

        public LabelViewModel Text
        {
            get => text;
            set
            {
                text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Setting SelectedIcon or DeSelectedIcon raises a notification only under its own name,
        /// not under Icon.
        /// </summary>
        public IconViewModel Icon => IsSelected ? SelectedIcon : DeSelectedIcon;

        public IconViewModel SelectedIcon
        {
            get => selectedIcon;
            set
            {
                selectedIcon = value;
                RaisePropertyChanged(nameof(SelectedIcon));
            }
        }

        public IconViewModel DeSelectedIcon
        {
            get => deSelectedIcon;
            set
            {
                deSelectedIcon = value;
                RaisePropertyChanged(nameof(DeSelectedIcon));
            }
        }
    }

    public class ChoicePageElementViewModel<T> : ChoicePageElementViewModel
    {
        public ChoicePageElementViewModel()
        {
        }

        public ChoicePageElementViewModel(StringsIds text, T value) : base(text)
        {
            // Goes through the typed setter, so the value is stored in the base SelectedValue and
            // a SelectedValue change is raised.
            SelectedValue = value;
        }

        /// <summary>
        /// This property is declared with new, so code that holds the base type still reaches the
        /// untyped SelectedValue.
        /// </summary>
        public new T SelectedValue
        {
            // Returns default(T) when the stored object is not a T, for example when it was set
            // through the base type.
            get => base.SelectedValue is T ? (T)base.SelectedValue : default(T);
            set
            {
                base.SelectedValue = value;
                RaisePropertyChanged(nameof(SelectedValue));
            }
        }
    }
}
