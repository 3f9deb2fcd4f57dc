/*
 * Holds one named setting row of a test page with a left and a right side, each with an enabled
 * flag, a selected flag, a current value, a list of choices and commands set by whoever builds the
 * row. HasOptionsLeft and HasOptionsRight are computed from a side's value and list, and the
 * setters of those raise them. The command properties raise no change, so they take effect only if
 * set before a view binds.
 */
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.ViewModels.TestPage
{
    public class HISettingItemViewModel : MvxViewModel
    {
        public string Name { get; set; }

        private bool _leftButtonEnabled;
        private bool _rightButtonEnabled;

        private bool _leftButtonSelected;
        private bool _rightButtonSelected;

        private string _leftSideValue;
        private string _rightSideValue;

        /// <summary>
        /// HasOptions calls Any() on these on every read, so a lazy sequence is enumerated again
        /// each time.
        /// </summary>
        private IEnumerable<string> _leftSideValues;
        private IEnumerable<string> _rightSideValues;

        public bool LeftButtonEnabled
        {
            get { return _leftButtonEnabled; }
            set { SetProperty(ref _leftButtonEnabled, value); }
        }

        public bool RightButtonEnabled
        {
            get { return _rightButtonEnabled; }
            set { SetProperty(ref _rightButtonEnabled, value); }
        }

        public bool LeftButtonSelected
        {
            get { return _leftButtonSelected; }
            set { SetProperty(ref _leftButtonSelected, value); }
        }

        public bool RightButtonSelected
        {
            get { return _rightButtonSelected; }
            set { SetProperty(ref _rightButtonSelected, value); }
        }

        public string LeftSideValue
        {
            get { return _leftSideValue; }
            set
            {
                SetProperty(ref _leftSideValue, value);
                // HasOptionsLeft is raised even when SetProperty found the value unchanged.
                RaisePropertyChanged(() => HasOptionsLeft);
            }
        }
        public string RightSideValue
        {
            get { return _rightSideValue; }
            set
            {
                SetProperty(ref _rightSideValue, value);
                RaisePropertyChanged(() => HasOptionsRight);
            }
        }

        public IEnumerable<string> LeftSideValues
        {
            get { return _leftSideValues; }
            // Replacing the choice list can flip HasOptionsLeft, so it is raised here too.
            set { SetProperty(ref _leftSideValues, value); RaisePropertyChanged(() => HasOptionsLeft); }
        }

        public IEnumerable<string> RightSideValues
        {
            get { return _rightSideValues; }
            set { SetProperty(ref _rightSideValues, value); RaisePropertyChanged(() => HasOptionsRight); }
        }

        public MvxCommand LeftButtonSelectCommand { get; set; }
        public MvxCommand RightButtonSelectCommand { get; set; }
        public MvxCommand<string> LeftSpinnerSelectCommand { get; set; }
        public MvxCommand<string> RightSpinnerSelectCommand { get; set; }

        /// <summary>
        /// True only with at least one choice and a non-empty current value: choices ["A"] with
        /// value "" gives false, with value "A" gives true.
        /// </summary>
        public bool HasOptionsLeft
        {
            get
            {
                // This is computed, so a view bound to it sees a change only when the setters of the
                // values it reads raise HasOptionsLeft.
                return _leftSideValues != null && _leftSideValues.Any() && !string.IsNullOrEmpty(_leftSideValue);
            }
        }

        /// <summary>
        /// Same rule as HasOptionsLeft, driven by the right-side value and list setters.
        /// </summary>
        public bool HasOptionsRight
        {
            get
            {
                return _rightSideValues != null && _rightSideValues.Any() && !string.IsNullOrEmpty(_rightSideValue);
            }
        }
    }
}
