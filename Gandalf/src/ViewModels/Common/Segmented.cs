/*
 * Models a segmented selector: an ordered list of segments, one selected segment, and the colors,
 * font and border it is drawn with. The selection can be set by item or by index, and either way
 * it ends in SelectedItem. SelectedItem notifies SelectedIndex, raises SelectedIndexChanged and
 * runs the SelectionChanged command when that command can execute. Styling defaults come from the
 * dark theme. Each SegmentViewModel carries a title and a badge text and reports badge changes
 * through its own event.
 */
using System;
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;

using Common;
using Gandalf.Classes;


namespace Gandalf.ViewModels.Common
{
    public class SegmentedViewModel : MvxViewModel
    {
        private ObservableCollection<SegmentViewModel> segments = new ObservableCollection<SegmentViewModel>();

        public event EventHandler SelectedIndexChanged;
        private SegmentViewModel selected;
        private IMvxCommand selectionChanged;
        private GNColor tintColor;
        private GNColor backColor;
        private FontStyle fontStyle;
        private float borderWidth;
        private bool visible;
        private bool useArrow;

        public IMvxCommand SelectionChanged
        {
            get
            {
                return selectionChanged;
            }
            set
            {
                SetProperty(ref selectionChanged, value);
            }
        }

        public SegmentViewModel SelectedItem
        {
            get
            {
                return selected;
            }
            set
            {
                // The follow-up work runs only when SetProperty reports a real change, so
                // reselecting the current segment fires nothing.
                if (SetProperty(ref selected, value))
                {
                    RaisePropertyChanged(nameof(SelectedIndex));
                    SelectedIndexChanged.Raise(this, EventArgs.Empty);
                    if (selectionChanged != null && selectionChanged.CanExecute())
                    {
                        selectionChanged.Execute();
                    }
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                // No selection gives -1. A selected item that is no longer in Items also gives -1,
                // because IndexOf does not find it.
                if (selected == null)
                {
                    return -1;
                }
                return segments.IndexOf(selected);
            }

            set
            {
                // Out-of-range values clear the selection instead of throwing. With two segments,
                // 1 selects the second, while 2 or -1 sets SelectedItem to null.
                if (value < segments.Count && value >= 0)
                {
                    SelectedItem = segments[value];
                }
                else
                {
                    SelectedItem = default(SegmentViewModel);
                }
            }
        }

        public ObservableCollection<SegmentViewModel> Items
        {
            get
            {
                return segments;
            }
        }

        public float BorderWidth
        {
            get
            {
                return borderWidth;
            }
            set
            {
                SetProperty(ref borderWidth, value);
            }
        }

        public GNColor TintColor
        {
            get
            {
                return tintColor;
            }
            set
            {
                SetProperty(ref tintColor, value);
            }
        }

        public GNColor BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                SetProperty(ref backColor, value);
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return fontStyle;
            }
            set
            {
                SetProperty(ref fontStyle, value);
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                SetProperty(ref visible, value);
            }
        }

        public bool UseArrow
        {
            get
            {
                return useArrow;
            }
            set
            {
                SetProperty(ref useArrow, value);
            }
        }

        public SegmentedViewModel(SegmentViewModel[] items = null)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    Items.Add(item);
                }

                if (Items.Count > 0)
                {
                    // The first item is selected here, before any SelectionChanged command or
                    // outside event handler can be attached, so this initial selection notifies no
                    // caller.
                    SelectedItem = Items[0];
                }
            }

            // This runs after the initial selection and writes the fields directly, so these
            // defaults raise no change notifications.
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            var theme = SharedThemeManager.DarkTheme;

            useArrow = true;
            visible = true;
            fontStyle = theme.FontStyles.TabActive;
            tintColor = theme.Brand;
            backColor = theme.Background;
            borderWidth = 1;
        }

        /// <summary>
        /// The object initializer runs after the constructor, so the light background replaces the
        /// dark default, and SelectedIndex then moves the selection away from the first segment.
        /// CreateActiveClosed(1) selects Closed, and an index outside 0 to 1 leaves nothing
        /// selected.
        /// </summary>
        public static SegmentedViewModel CreateActiveClosed(int selectedIndex = 0)
        {
            return new SegmentedViewModel(new[]
            {
                new SegmentViewModel(new StringsIds("RemoteOptimizationRFXButtonActive")),
                new SegmentViewModel(new StringsIds("RemoteOptimizationRFXButtonClosed"))
            })
            {
                BackColor = SharedThemeManager.LightTheme.Background,
                SelectedIndex = selectedIndex
            };
        }
    }

    public class SegmentViewModel : MvxViewModel
    {
        private StringsIds title;
        private StringsIds badge;

        public event EventHandler BadgeChanged;

        public StringsIds Title
        {
            get
            {
                return title;
            }
            set
            {
                SetProperty(ref title, value);
            }
        }

        public StringsIds Badge
        {
            get
            {
                return badge;
            }
            set
            {
                // BadgeChanged is raised on every assignment, even when SetProperty finds the
                // value unchanged.
                SetProperty(ref badge, value);
                BadgeChanged.Raise(this);
            }
        }

        public SegmentViewModel(StringsIds title = null, StringsIds badge = null)
        {
            // Null arguments become empty StringsIds, so Title and Badge start non-null.
            this.title = title ?? new StringsIds();
            this.badge = badge ?? new StringsIds();
        }
    }
}
