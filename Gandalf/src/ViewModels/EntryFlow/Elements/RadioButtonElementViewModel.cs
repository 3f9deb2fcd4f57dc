/*
 * A radio button view model with a three-valued state and an icon model that follows it. Changing
 * State raises its own notification, then swaps in a freshly built icon through
 * IconViewModelFromState, and that swap raises a second notification. It starts in Undefined with
 * the indeterminate brand-colored icon.
 */
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.EntryFlow.Elements
{
    public class RadioButtonElementViewModel : MvxViewModel
    {
        public enum RadioButtonState
        {
            Undefined,
            Selected,
            Unselected,
        }

        private static readonly string RadioButtonUndefinedImageName = "icon_radiobutton_s"; 
        private static readonly string RadioButtonSelectedImageName = "icon_dot_check_selected_s" ;
        private static readonly string RadioButtonDeselectedImageName = "icon_dot_denei_selected_m";

        private RadioButtonState state;
        private IconViewModel radioButtonImageModel;

        public RadioButtonElementViewModel()
        {
            state = RadioButtonState.Undefined;
            // The initial icon is built directly because the State setter only runs its work on a
            // change, and state already starts as Undefined; it matches the Undefined case below.
            radioButtonImageModel = new IconViewModel
            {
                IconName = RadioButtonUndefinedImageName,
                NormalColor = SharedThemeManager.LightTheme.Brand,
                IsIndeterminate = true
            };
        }

        public RadioButtonState State
        {
            get { return state; }
            set
            {
                // Assigning the current state again does nothing, so no notifications fire and the
                // icon is left alone.
                if (value != state)
                {
                    state = value;
                    RaisePropertyChanged(() => State);
                    // State is announced before the icon changes, so listeners to State still see
                    // the previous icon at that moment.
                    RadioButtonImageModel = IconViewModelFromState(state);
                }
            }
        }

        public IconViewModel RadioButtonImageModel
        {
            get { return radioButtonImageModel; }
            private set
            {
                // Only a different icon instance raises RadioButtonImageModel.
                if (value != radioButtonImageModel)
                {
                    radioButtonImageModel = value;
                    RaisePropertyChanged(() => RadioButtonImageModel);
                }
            }
        }
        
        /// <summary>
        /// Builds a new icon for each call, and only the Undefined icon is marked indeterminate.
        /// Selected uses the Success color, while Undefined and Unselected use Brand.
        /// </summary>
        private IconViewModel IconViewModelFromState(RadioButtonState state)
        {
            switch (state)
            {
                case RadioButtonState.Undefined:
                    return new IconViewModel
                    {
                        IconName = RadioButtonUndefinedImageName,
                        NormalColor = SharedThemeManager.LightTheme.Brand,
                        IsIndeterminate = true
                    };

                case RadioButtonState.Selected:
                    return new IconViewModel
                    {
                        IconName = RadioButtonSelectedImageName,
                        NormalColor = SharedThemeManager.LightTheme.Success
                    };

                case RadioButtonState.Unselected:
                    return new IconViewModel
                    {
                        IconName = RadioButtonDeselectedImageName,
                        NormalColor = SharedThemeManager.LightTheme.Brand
                    };
                // Covers enum values outside the three named ones, such as a cast integer, and
                // shows the undefined image without the indeterminate flag.
                default:
                   return new IconViewModel { IconName = RadioButtonUndefinedImageName, NormalColor = SharedThemeManager.LightTheme.Brand};
            }
        }
    }
}
