using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Core;

namespace Gandalf.NavigationFlow
{
    /// <summary>
    /// Works out the current wizard step from the pages the user moves through. Once started on a
    /// page, every page marked with <see cref="NavigationFlowAttribute"/> that the view dispatcher
    /// shows is one step further and every such page closed one step back; pages that are not part
    /// of the navigation are passed over, and a start page begins the flow anew. The first page
    /// that counts is step 0; CurrentStep is null while no page counts.
    /// </summary>
    public class AutoNavigationFlowManager : INavigationFlowManager
    {
        private readonly List<Type> _pages = new List<Type>();
        private IGNViewDispatcher _viewDispatcher;
        private int? _currentStep;

        public int NumberOfSteps { get; set; }

        public int? CurrentStep
        {
            get { return _currentStep; }
            set
            {
                if (_currentStep == value)
                {
                    return;
                }

                _currentStep = value;
                CurrentStepChanged?.Invoke(this, new CurrentStepEventArgs(value));
            }
        }

        public event EventHandler<CurrentStepEventArgs> CurrentStepChanged;

        /// <summary>
        /// Starts a flow on the given page. With announceStep false the step of that page is taken
        /// without raising CurrentStepChanged, for a page that shows its own step.
        /// </summary>
        public void StartListeningToViewModelChanges(Type startViewModelType, bool announceStep = true)
        {
            _pages.Clear();
            _pages.Add(startViewModelType);

            if (announceStep)
            {
                CurrentStep = CountedStep();
            }
            else
            {
                _currentStep = CountedStep();
            }

            if (_viewDispatcher == null)
            {
                _viewDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
                if (_viewDispatcher != null)
                {
                    _viewDispatcher.ShowViewModelCalled += OnShowViewModelCalled;
                    _viewDispatcher.CloseCalled += OnCloseCalled;
                }
            }
        }

        private void OnShowViewModelCalled(object sender, ViewModelEventArgs e)
        {
            var type = e.ViewModelType ?? e.ViewModel?.GetType();
            var attribute = FlowAttribute(type);
            if (_pages.Count == 0 || attribute == null)
            {
                return;
            }

            // A page shown again (the page the flow started on, or one the user came back to) is
            // where the flow now stands.
            var index = _pages.IndexOf(type);
            if (index >= 0)
            {
                _pages.RemoveRange(index + 1, _pages.Count - index - 1);
            }
            else if (attribute.IsStartPage)
            {
                _pages.Clear();
                _pages.Add(type);
            }
            else
            {
                _pages.Add(type);
            }

            CurrentStep = CountedStep();
        }

        private void OnCloseCalled(object sender, ViewModelEventArgs e)
        {
            var index = _pages.LastIndexOf(e.ViewModelType ?? e.ViewModel?.GetType());
            if (index < 0)
            {
                return;
            }

            _pages.RemoveRange(index, _pages.Count - index);
            CurrentStep = CountedStep();
        }

        private int? CountedStep()
        {
            var count = _pages.Count(IsStep);
            return count == 0 ? (int?)null : count - 1;
        }

        private static bool IsStep(Type type)
        {
            var attribute = FlowAttribute(type);
            return attribute != null && attribute.IsPartOfNavigation && !attribute.IsStartPage;
        }

        private static NavigationFlowAttribute FlowAttribute(Type type)
        {
            return type?.GetTypeInfo().GetCustomAttribute<NavigationFlowAttribute>();
        }
    }
}
