/*
 * Grid option item that adds an icon, a label, grid spans and horizontal alignment to a selectable
 * item. Its background color is computed from the selection state, choosing between the selected
 * and normal colors given at construction.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class OptionGridItemViewModel<T> : SelectableItemPageElementBase<T>
    {
        /// <summary>
        /// With no colors given, both backgrounds are GNColor.Empty.
        /// </summary>
        public OptionGridItemViewModel()
            : this(GNColor.Empty, GNColor.Empty)
        { }

        public OptionGridItemViewModel(GNColor selectedBackgroundColor, GNColor normalBackgroundColor)
        {
            this.normalBackgroundColor = normalBackgroundColor;
            this.selectedBackgroundColor = selectedBackgroundColor;
        }

        /// <summary>
        /// BackgroundColor has no setter, so a selection change must announce it here for bound
        /// views to pick up the other color.
        /// </summary>
        protected override void OnSelectedChanged()
        {
            base.OnSelectedChanged();
            this.RaisePropertyChanged(nameof(this.BackgroundColor));
        }

        private GNColor selectedBackgroundColor;
        private GNColor normalBackgroundColor;

        /// <summary>
        /// Example: built with a brand color as the selected color and Empty as the normal one, a
        /// selected item reports the brand color and a deselected item reports Empty.
        /// </summary>
        public GNColor BackgroundColor => this.IsSelected ? this.selectedBackgroundColor : this.normalBackgroundColor;

        private IconViewModel icon;
        public IconViewModel Icon
        {
            get => this.icon;
            set
            {
                this.icon = value;
                this.RaisePropertyChanged(nameof(this.Icon));
            }
        }

        private LabelViewModel text;
        public LabelViewModel Text
        {
            get => this.text;
            set
            {
                this.text = value;
                this.RaisePropertyChanged(nameof(this.Text));
            }
        }

        /// <summary>
        /// Spans start at one cell; the setters store any value as given.
        /// </summary>
        private int columnSpan = 1;
        public int ColumnSpan
        {
            get => this.columnSpan;
            set
            {
                this.columnSpan = value;
                this.RaisePropertyChanged(nameof(this.ColumnSpan));
            }
        }

        private int rowSpan = 1;
        public int RowSpan
        {
            get => this.rowSpan;
            set
            {
                this.rowSpan = value;
                this.RaisePropertyChanged(nameof(this.RowSpan));
            }
        }

        private Alignment horizontalAlignment = Alignment.Center;
        public Alignment HorizontalAlignment
        {
            get => this.horizontalAlignment;
            set
            {
                this.horizontalAlignment = value;
                this.RaisePropertyChanged(nameof(this.HorizontalAlignment));
            }
        }
    }
}
