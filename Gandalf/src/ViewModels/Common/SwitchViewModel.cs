/*
 * Holds a switch's on/off value, its enabled flag and two colors for binding. The color setters
 * raise a change notification on every assignment, while SelectedValue and Enabled raise one only
 * when the value actually changes.
 */
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    /**
     * This class handles the switch logic and it's binding.
     */
    public class SwitchViewModel : GNViewModel
    {
        private GNColor backgroundColor;
        private GNColor selectedColor;

        private bool selectedValue;

        private bool enabled;

        /// <summary>
        /// Only the selected color gets a default, the light theme brand color. The background
        /// color keeps its default value, and Enabled starts false.
        /// </summary>
        public SwitchViewModel()
        {
            SelectedColor = SharedThemeManager.LightTheme.Brand;
        }

        public GNColor BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        public GNColor SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                selectedColor = value;
                RaisePropertyChanged("SelectedColor");
            }
        }

        public bool SelectedValue
        {
            get { return selectedValue; }
            set
            {
                // Assigning the current value raises nothing.
                if (selectedValue != value)
                {
                    selectedValue = value;
                    RaisePropertyChanged("SelectedValue");
                }
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set 
            {
                if (enabled != value)
                {
                    enabled = value;
                    RaisePropertyChanged(() => Enabled);
                }
            }
        }
    }
}
