/*
 * Hosts the ROS wizard: fragments are shown in a WizardPageControl whose header and footer are
 * rebound to each page view model. The first fragment's view model type is remembered, so closing
 * or backing out of that page finishes the whole activity. On a back press the activity view model
 * decides whether the current page may go back or close. Fragment changes and final closes are
 * reported to the main-thread dispatcher when it is an IGNViewDispatcher. The footer's button list
 * is watched so that a warranty button found there is copied into the header, and ShowSpinner lets
 * bindings start or stop a spinner on a right-aligned button.
 */
using Android.OS;
using Android.Views;
using Gandalf.Droid.Shared.Activities;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Droid;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.WeakSubscription;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using ToolbarButtonViewModel = Gandalf.ViewModels.Common.ToolbarButtonViewModel;

namespace Gandalf.Droid.Areas.Personal.ROS
{
    public class RSRActivity : NavigationActivity<DroidActivityViewModel>
    {
        #region Fields

        /// <summary>
        /// Weak subscription to the current ButtonList's change events, replaced whenever
        /// ButtonList is reassigned.
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription _buttonListListener;
        /// <summary>
        /// Set on the first fragment change and never replaced. Close and OnBackPressed compare
        /// against it to tell the opening page from later ones.
        /// </summary>
        private Type _firstShownViewModel;
        private ObservableCollection<ToolbarButtonViewModel> _buttonList;

        #endregion

        #region Life cycle
        protected override void OnCreate(Bundle bundle)
        {
            // Saved state is discarded, so base.OnCreate starts from scratch rather than restoring
            // a previous instance's state.
            bundle = null;
            // The wizard control and its header and footer are created before base.OnCreate runs,
            // so they already exist while it does.
            _pageView = new WizardPageControl(this);
            _header = _pageView.Header;
            _footer = _pageView.Footer;
            base.OnCreate(bundle);
        }

        public override void OnFragmentChanging(IMvxCachedFragmentInfo fragmentInfo, Android.Support.V4.App.FragmentTransaction transaction)
        {
            // Only the first fragment is recorded. For example, if page A is shown and then page
            // B, A's view model type stays stored.
            if (_firstShownViewModel == null)
                _firstShownViewModel = fragmentInfo.ViewModelType;
            base.OnFragmentChanging(fragmentInfo, transaction);
        }

        public override void OnFragmentChanged(IMvxCachedFragmentInfo fragmentInfo)
        {
            base.OnFragmentChanged(fragmentInfo);
            // The notice goes only to an IGNViewDispatcher; with any other dispatcher nothing is
            // reported. The first entry of the current cacheable fragment info is taken as the
            // page now shown.
            var delegator = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
            if (delegator != null)
            {
                var info = GetCurrentCacheableFragmentsInfo().FirstOrDefault();
                if (info != null)
                {
                    delegator.OnDroidNextPressed(ViewModel, info.ViewModelType);
                }
            }
        }

        protected override void OnPause()
        {
            // Sets the stay_still and slide_down animations for the transition when the activity
            // leaves the foreground.
            OverridePendingTransition(Resource.Animation.stay_still, Resource.Animation.slide_down);
            base.OnPause();
        }

        #endregion

        #region Navigation
        public override bool Close(IMvxViewModel viewModel)
        {
            // Closing the opening page ends the whole activity instead of popping a fragment. Any
            // other view model goes through the base close.
            if (viewModel.GetType() == _firstShownViewModel)
            {
                Finish();
                return true;
            }
            else
            {
                return base.Close(viewModel);
            }
        }

        public override void OnBackPressed()
        {
            var currentFragmentInfo = GetCurrentCacheableFragmentsInfo().FirstOrDefault();
            // This pops back only when the current page is not the opening one and the activity
            // view model allows it for the current page's view model, which GetROSViewModel may
            // give as null. Otherwise the back press is treated as a close.
            if (currentFragmentInfo?.ViewModelType != _firstShownViewModel && ViewModel.CanGoBack(GetROSViewModel()))
            {
                base.OnBackPressed();
            }
            else
            {
                // If CanClose refuses, the back press does nothing at all. If it agrees, the
                // dispatcher is told which page was left, and then Finish runs.
                if (ViewModel.CanClose(GetROSViewModel()))
                {
                    var delegator = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
                    if (delegator != null && currentFragmentInfo != null)
                    {
                        delegator.OnDroidBackPressed(ViewModel, currentFragmentInfo.ViewModelType);
                    }
                    Finish();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no MvxFragment on top, when that fragment has no view model,
        /// or when its view model is not a ROSDetailsViewModel.
        /// </summary>
        private PageViewModelBase GetROSViewModel()
        {
            var mvxFragment = FindCurrentMvxFragment();

            if (!IsCurrentMvxFragmentValid(mvxFragment))
            {
                return null;
            }
            return mvxFragment.ViewModel as ROSDetailsViewModel;
        }

        /// <summary>
        /// Takes the last non-null fragment in the manager's list as the current one; a non-Mvx
        /// fragment in that place yields null.
        /// </summary>
        private MvxFragment FindCurrentMvxFragment() => SupportFragmentManager.Fragments.LastOrDefault(x => x != null) as MvxFragment;

        private bool IsCurrentMvxFragmentValid(MvxFragment mvxFragment)
        {
            if (mvxFragment != null)
            {
                var currentFragmentViewModel = mvxFragment.ViewModel;
                return currentFragmentViewModel != null;
            }

            return false;
        }

        #endregion

        #region Button management
        protected override void UpdateFooterButtonsWithViewModel(IMvxViewModel viewModel)
        {
            // Nothing is bound until the footer exists and the view model is a page view model.
            if (_footer == null)
                return;
            var pageVM = viewModel as PageViewModelBase;
            if (pageVM == null)
                return;
            _footer.DataContext = pageVM.Footer;
            // A wizard status view model takes priority over the plain header. Its status strip is
            // shown or hidden by ShowView, and a page title with non-blank text is copied onto it
            // before binding.
            if (pageVM.WizardStatusViewModel != null)
            {
                _header.Status.Visibility = pageVM.WizardStatusViewModel.ShowView ? ViewStates.Visible : ViewStates.Gone;
                if (pageVM.Title != null && pageVM.Title.Text != null && !string.IsNullOrWhiteSpace(pageVM.Title.Text.Text))
                    pageVM.WizardStatusViewModel.Title = pageVM.Title;
                _header.DataContext = pageVM.WizardStatusViewModel;

                // The status strip keeps its first data context across pages. On later pages it is
                // rebound only when the page is an InstallGuideViewModel.
                if (_header.Status.DataContext == null)
                {
                    _header.Status.DataContext = pageVM.WizardStatusViewModel;
                }
                else if (pageVM is InstallGuideViewModel)
                {
                    _header.Status.DataContext = pageVM.WizardStatusViewModel;
                }
            }
            else if (pageVM.Header != null)
            {
                // Without wizard status, the page's own header is used, with the same non-blank
                // title copy. If the page has neither, the header keeps its previous data context.
                if (pageVM.Title != null && pageVM.Title.Text != null && !string.IsNullOrWhiteSpace(pageVM.Title.Text.Text))
                    pageVM.Header.Title = pageVM.Title;
                _header.DataContext = pageVM.Header;
            }
            // Assigning through the property passes ConfigureBindingAndEvents to SetProperty,
            // which rewires the change listener to the new list and syncs the warranty button.
            ButtonList = pageVM.Footer.ButtonList;
        }

        #endregion
        protected override View GetFirstContentViewToInject()
        {
            // A blank placeholder view is returned as the first injected content.
            return new View(this);
        }

        #region Events
        private void ConfigureBindingAndEvents(ObservableCollection<ToolbarButtonViewModel> buttonList)
        {
            // The old subscription is disposed first so that a previous page's button list no
            // longer triggers BindButtonList.
            if (_buttonListListener != null)
            {
                _buttonListListener.Dispose();
                _buttonListListener = null;
            }

            if (buttonList != null)
            {
                _buttonListListener = buttonList.WeakSubscribe(OnButtonsCollectionChanged);
            }

            // Runs once right away so the header reflects the new list before it ever changes.
            BindButtonList();
        }

        private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BindButtonList();
        }

        private void BindButtonList()
        {
            // The warranty button is mirrored from the footer list into the header. It is added to
            // the header view model's list only if no warranty button is there yet, so repeated
            // calls add it once. When the footer has none, it is removed from the header's button
            // list.
            var item = _buttonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Warranty);
            if (item != null)
            {
                var headerVM = _header.DataContext as HeaderViewModel;
                if (!headerVM.ButtonList.Any(x => x.ButtonType == ToolbarButtonType.Warranty))
                {
                    headerVM.ButtonList.Add(item);
                }
            }
            else
            {
                _header.ButtonList.Remove(_header.ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Warranty));
            }
        }
        #endregion

        #region Properties

        public ObservableCollection<ToolbarButtonViewModel> ButtonList
        {
            get => _buttonList;
            // SetProperty is given ConfigureBindingAndEvents as its callback for the new list.
            set => this.SetProperty(ref _buttonList, value, ConfigureBindingAndEvents);
        }

        /// <summary>
        /// Chooses whether ShowSpinner targets the footer's right-aligned button (true) or the
        /// header's (false).
        /// </summary>
        public bool ShowSpinnerOnLastButton { get; set; }

        public bool ShowSpinner
        {
            // The getter always reports false. The setter starts or stops a spinner on the first
            // right-aligned button of the footer or header, chosen by ShowSpinnerOnLastButton.
            // With no view model or no such button, nothing happens.
            get { return false; }
            set
            {
                if (ViewModel == null)
                    return;
                if (value)
                {
                    ButtonControl button = null;
                    if (ShowSpinnerOnLastButton)
                        button = _footer.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.Right);
                    else
                        button = _header.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.Right);
                    button?.ShowSpinner(0.2f);
                }
                else
                {
                    ButtonControl button = null;
                    if (ShowSpinnerOnLastButton)
                        button = _footer.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.Right);
                    else
                        button = _header.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.Right);
                    button?.HideSpinner();
                }
            }
        }
        #endregion
    }
}
