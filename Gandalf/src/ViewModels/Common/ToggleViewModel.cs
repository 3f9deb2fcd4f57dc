/*
 * Models a selectable toggle button whose background, label and icon each have a selected and an
 * unselected variant. The base class supplies IsSelected and SelectedValue. On each selection
 * change, the three derived properties BackgroundColor, TextViewModel and ImageViewModel are
 * re-announced. Each variant setter re-announces its derived property only when that variant is
 * the one in use. ToggleViewModel<T> builds both label variants from one text, plus optional icons
 * and a typed value.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ViewModels.Common
{
    public class ToggleViewModel : SelectableItemPageElementBase
    {
        /// <summary>
        /// The base handler runs first; then the three derived getters are re-announced so bound
        /// views read the variants that match the new state.
        /// </summary>
        protected override void OnSelectedChanged()
        {
            base.OnSelectedChanged();
            RaisePropertyChanged(nameof(BackgroundColor));
            RaisePropertyChanged(nameof(TextViewModel));
            RaisePropertyChanged(nameof(ImageViewModel));
        }

        private LabelViewModel selectedTextViewModel;
        private LabelViewModel unselectedTextViewModel;
        public GNColor SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set
            {
                selectedBackgroundColor = value;
                // Only the variant that BackgroundColor currently returns needs a notification,
                // since changing the unselected color while selected does not alter what is shown.
                if (IsSelected)
                {
                    RaisePropertyChanged(nameof(BackgroundColor));
                }
            }
        }
        public GNColor UnselectedBackgroundColor
        {
            get { return unselectedBackgroundColor; }
            set
            {
                unselectedBackgroundColor = value;
                if (!IsSelected)
                {
                    RaisePropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        public LabelViewModel SelectedTextViewModel
        {
            get { return selectedTextViewModel; }
            set
            {
                selectedTextViewModel = value;
                if (IsSelected)
                {
                    RaisePropertyChanged(nameof(TextViewModel));
                }
            }
        }

        public LabelViewModel UnselectedTextViewModel
        {
            get { return unselectedTextViewModel; }
            set
            {
                unselectedTextViewModel = value;
                if (!IsSelected)
                {
                    RaisePropertyChanged(nameof(TextViewModel));
                }
            }
        }

        private Alignment verticalTextAlignment;
        private IconViewModel selectedIconViewModel;
        private IconViewModel unselectedIconViewModel;
        public IconViewModel SelectedIconViewModel
        {
            get { return selectedIconViewModel; }
            set
            {
                selectedIconViewModel = value;
                if (IsSelected)
                {
                    RaisePropertyChanged(nameof(ImageViewModel));
                }
            }
        }

        public IconViewModel UnselectedIconViewModel
        {
            get { return unselectedIconViewModel; }
            set
            {
                unselectedIconViewModel = value;
                if (!IsSelected)
                {
                    RaisePropertyChanged(nameof(ImageViewModel));
                }
            }
        }

        /// <summary>
        /// Border color, width and radius default to the light theme element color, 1 and 4, and
        /// each one notifies on every assignment, whether or not the value changed.
        /// </summary>
        private GNColor borderColor = SharedThemeManager.LightTheme.Element;
        public GNColor BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                RaisePropertyChanged(nameof(BorderColor));
            }
        }
        private float borderWidth = 1.0f;
        public float BorderWidth
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                RaisePropertyChanged(nameof(BorderWidth));
            }
        }
        private float cornerRadius = 4.0f;
        public float CornerRadius
        {
            get { return cornerRadius; }
            set
            {
                cornerRadius = value;
                RaisePropertyChanged(nameof(CornerRadius));
            }
        }
        /// <summary>
        /// These initializers run before any constructor body, so ToggleViewModel&lt;T&gt; sees
        /// these defaults when it colors its icons.
        /// </summary>
        private GNColor selectedBackgroundColor = SharedThemeManager.LightTheme.Element;
        private GNColor unselectedBackgroundColor = SharedThemeManager.LightTheme.Background;
        public GNColor BackgroundColor
        {
            get
            {
                // With the defaults, this yields the light theme element color while selected and
                // the light theme background while unselected.
                return this.IsSelected ? SelectedBackgroundColor : UnselectedBackgroundColor;
            }
        }

        public LabelViewModel TextViewModel
        {
            get
            {
                return this.IsSelected ? SelectedTextViewModel : UnselectedTextViewModel;
            }
        }

        public Alignment VerticalTextAlignment
        {
            get { return verticalTextAlignment; }
            set
            {
                verticalTextAlignment = value;
                RaisePropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        public IconViewModel ImageViewModel
        {
            get
            {
                return this.IsSelected ? SelectedIconViewModel : UnselectedIconViewModel;
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get => isEnabled;
            // Unlike the other setters, this one notifies only on a real change, through
            // SetProperty.
            set => SetProperty(ref isEnabled, value);
        }
    }

    public class ToggleViewModel<T>: ToggleViewModel
    {

        /// <summary>
        /// Both default icon names are null, so the parameterless and two-argument constructors
        /// create no icons, and ImageViewModel returns null.
        /// </summary>
        private const string DefaultSelectedImageName = null; // null causes no image to be created.
        private static readonly StringsIds DefaultText = new StringsIds();
        private static readonly T DefaultValue = default(T);
        private const string DefaultUnselectedImageName = null; // null causes no image to be created.
        private const uint DefaultEnvironmentID = 0;
        public ToggleViewModel() : this(DefaultText, DefaultValue, DefaultSelectedImageName, DefaultUnselectedImageName, DefaultEnvironmentID)
        {
        }
        public ToggleViewModel(StringsIds text, T value)
            : this(text, value, DefaultSelectedImageName, DefaultUnselectedImageName, DefaultEnvironmentID)
        {
        }
        /// <summary>
        /// Both label variants get the same text with different fonts; the selected one uses the
        /// Selected font style.
        /// </summary>
        public ToggleViewModel(StringsIds text, T value, string selectedIconName, string unselectedIconName = null, uint enviromentID = 0)
        {
            SelectedValue = value;
            EnvironmentID = enviromentID;
            UnselectedTextViewModel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter,
                Text = text,
            };
            SelectedTextViewModel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenterSelected,
                Text = text,
            };
            if (selectedIconName != null)
            {
                // Each icon takes the opposite state's background color: the selected icon is
                // drawn in the unselected background color, and the unselected icon in the
                // selected one. Both colors are read once here, so later background changes do not
                // recolor the icons.
                SelectedIconViewModel = new IconViewModel
                {
                    IconName = selectedIconName,
                    NormalColor = UnselectedBackgroundColor,
                };
            }
            // When only one name is given, both states share that icon. When selectedIconName is
            // null and an unselected name is given, only the unselected icon exists, so
            // ImageViewModel is null while selected.
            unselectedIconName = unselectedIconName ?? selectedIconName;
            if (unselectedIconName != null)
            {
                UnselectedIconViewModel = new IconViewModel
                {
                    IconName = unselectedIconName,
                    NormalColor = SelectedBackgroundColor,
                };
            }
        }

        public new T SelectedValue
        {
            // Returns default(T) whenever the stored base value is not a T, null included; for
            // example, for ToggleViewModel<int> a null base value reads as 0.
            get { return base.SelectedValue is T ? (T)base.SelectedValue : default(T); }
            set { base.SelectedValue = value; }
        }

        /// <summary>
        /// Set from the constructor argument, or 0 when none is given; nothing in this class reads
        /// it.
        /// </summary>
        public uint EnvironmentID
        { get; set; }
    }
}
