/*
 * Describes a wizard's header: a list of step icons, an optional current step and a progress bar.
 * WizardStatusViewModel gets its current step either by direct assignment or from
 * OnCurrentStepChanged, which can be subscribed to an event that carries CurrentStepEventArgs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using MvvmCross.Core.ViewModels;

using Common;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.NavigationFlow;

namespace Gandalf.ViewModels.Common
{
    public class WizardStepViewModel : MvxViewModel
    {
        public WizardStepViewModel(string icon)
        {
            // Each step icon is drawn in the light theme element color.
            Icon = new IconViewModel { IconName = icon, NormalColor = SharedThemeManager.LightTheme.Element };
        }

        public IconViewModel Icon { get; private set; }
    }

    public class WizardStatusViewModel : HeaderViewModel
    {
        public ObservableCollection<WizardStepViewModel> Steps { get; set; } = new ObservableCollection<WizardStepViewModel>();

        public WizardStatusViewModel(List<WizardStepViewModel> steps, bool showProgressBar = true)
        {
            ShowProgressBar = showProgressBar;
            // A null list keeps the empty collection from the property initializer, so Steps is
            // not null after construction.
            if (steps != null)
            {
                Steps = new ObservableCollection<WizardStepViewModel>(steps);
            }

            // No step is current at the start.
            _currentStep = null;
            ColorStyle = ColorStyles.Light;
            ShowView = true;
        }

        public void OnCurrentStepChanged(object sender, CurrentStepEventArgs e)
        {
            // Null event arguments are ignored and leave the current step as it was.
            if (e == null)
            {
                return;
            }

            CurrentStep = e.CurrentStep;
        }

        private int? _currentStep;

        private bool _showProgressBar;

        /// <summary>
        /// The progress bar color is fixed to the light theme brand color and has no setter.
        /// </summary>
        private readonly GNColor _progressBarColor = SharedThemeManager.LightTheme.Brand;

        public GNColor ProgressBarColor
        {
            get { return _progressBarColor; }
        }

        public int ? CurrentStep
        {
            get { return _currentStep; }
            set
            {
                SetProperty(ref _currentStep, value);
            }
        }

        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                SetProperty(ref _showProgressBar, value);
            }
        }
    }
}
