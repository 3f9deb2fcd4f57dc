/*
 * Selectable option view model holding an icon, a label and a click command, tagged with a value
 * of T so a handler can tell which option was picked; selecting it swaps the icon between the
 * default and selected icon names.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.FittingRating
{
    public class ChoiceViewModel<T> : MvxViewModel
    {
        private IconViewModel _icon;
        private LabelViewModel _label;
        private MvxCommand _clickCommand;
        private bool _isSelected;
        public string DefaultIcon { get; }
        public string SelectedIcon { get; }

        public ChoiceViewModel(string defaultIcon, string selectedIcon)
        {
            DefaultIcon = defaultIcon;
            SelectedIcon = selectedIcon;
        }

        public IconViewModel Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public LabelViewModel Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // SetProperty returns true only when the value changes, so assigning the same
                // value again leaves the icon untouched; with a null Icon no swap happens, and an
                // icon assigned later keeps whatever name it was given.
                if (SetProperty(ref _isSelected, value) && Icon != null)
                {
                    Icon.IconName = _isSelected ? SelectedIcon : DefaultIcon;
                    Icon.Selected = _isSelected;
                }
            }
        }

        public MvxCommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        public T CategoryEnum { get; set; }
    }
}
