/*
 * Provides Android activity and fragment bases that show a page view model's elements as a list,
 * plus a shared builder for that list. RosActivity picks a header view model in priority order:
 * wizard status, then page header, then a factory header carrying the page title. It binds the
 * footer and copies any Send button from the footer buttons into the header. When the shown view
 * model changes, the header and ButtonList are rebound, and a weak subscription keeps the header's
 * Send button in step with later list changes. Both bases toggle the view model's IsOnScreen flag
 * around resume and pause, and start LoadDataAsync once the view model is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Views;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Activities;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Platform.WeakSubscription;
using System.Collections.Generic;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using System.Linq;

namespace Gandalf.Droid.Shared.Base
{
    /// <summary>
    /// Subclasses can override GetViewModelToViewMapper to pass item view mappings to the list
    /// adapter.
    /// </summary>
    public abstract class RosActivity<T> : NavigationActivity<T> where T : PageViewModelBase
    {
        /// <summary>
        /// Holds the weak subscription to the current _buttonList; it is replaced each time
        /// ButtonList is assigned.
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription _buttonListListener;
        private ObservableCollection<ToolbarButtonViewModel> _buttonList;

        protected override void OnCreate(Bundle bundle)
        {
            // Window features must be requested before content is set, so this call comes before
            // base.OnCreate.
            Window.RequestFeature(WindowFeatures.ContentTransitions);
            base.OnCreate(bundle);

            Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            // The factory header supplies the title, border and fill colors in the light style;
            // when the page has its own header view model, these values are copied onto it
            // instead.
            var header = HeaderViewModelFactory.CreateHeader(ViewModel.Title.Text, ColorStyles.Light);
            if (ViewModel.WizardStatusViewModel != null)
            {
                var headerViewModel = ViewModel.WizardStatusViewModel;
                headerViewModel.Title = header.Title;
                headerViewModel.BorderColor = header.BorderColor;
                headerViewModel.FillColor = header.FillColor;
                _header.DataContext = headerViewModel;
                // The status subview binds to the same wizard view model as the header.
                _header.Status.DataContext = headerViewModel;
            }
            else if (ViewModel.Header != null)
            {
                var headerViewModel = ViewModel.Header;
                headerViewModel.Title = header.Title;
                headerViewModel.BorderColor = header.BorderColor;
                headerViewModel.FillColor = header.FillColor;
                _header.DataContext = headerViewModel;
            }
            else if (ViewModel.Title != null)
            {
                header.Title = ViewModel.Title;
                _header.DataContext = header;
            }

            // The footer's Send button, if any, is also shown in the header; the cast relies on a
            // HeaderViewModel context chosen by the branches above.
            var send = ViewModel.Footer.ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Send);
            if (send != null)
            {
                ((HeaderViewModel)_header.DataContext).ButtonList.Add(send);
            }

            _footer.DataContext = ViewModel.Footer;
        }

        protected override View GetFirstContentViewToInject()
        {
            // List content comes from the shared helper, so activities and fragments build the
            // same list.
            return RosListHelper.GenerateListView(this, (IMvxAndroidBindingContext)BindingContext, ViewModel, GetViewModelToViewMapper());
        }

        public ObservableCollection<ToolbarButtonViewModel> ButtonList
        {
            get => _buttonList;
            // Each assignment runs ConfigureBindingAndEvents, which resubscribes to the list and
            // rebinds the header's Send button.
            set => this.SetProperty(ref _buttonList, value, ConfigureBindingAndEvents);
        }

        /// <summary>
        /// Chooses whether ShowSpinner targets the footer or the header.
        /// </summary>
        public bool ShowSpinnerOnLastButton { get; set; }

        /// <summary>
        /// The getter always returns false. Setting true shows a spinner, and setting false hides
        /// it, on the first End-aligned button of the footer or the header; nothing happens when
        /// there is no view model or no such button.
        /// </summary>
        public bool ShowSpinner
        {
            get => false;
            set
            {
                if (ViewModel == null) return;

                if (value)
                {
                    ButtonControl button = null;

                    if (ShowSpinnerOnLastButton)
                    {
                        button = _footer.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.End);
                    }
                    else
                    {
                        button = _header.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.End);
                    }

                    if (button == null) return;

                    button.ShowSpinner(.2f);
                }
                else
                {
                    ButtonControl button = null;

                    if (ShowSpinnerOnLastButton)
                    {
                        button = _footer.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.End);
                    }
                    else
                    {
                        button = _header.ButtonViews.FirstOrDefault(x => x.HorizontalAlignment == Alignment.End);
                    }

                    if (button == null) return;
                    button.HideSpinner();
                }
            }
        }

        protected virtual Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            // Null means the adapter gets no custom view mapping.
            return null;
        }

        /// <summary>
        /// Runs when the shown view model changes. The footer context is replaced first, then the
        /// header is chosen with the same priority as OnCreate, and last the ButtonList assignment
        /// rebinds the Send button.
        /// </summary>
        protected override void UpdateFooterButtonsWithViewModel(IMvxViewModel viewModel)
        {
            // Does nothing until the footer view exists.
            if (_footer == null) return;

            var evm = viewModel as PageViewModelBase;

            _footer.DataContext = evm.Footer;

            if (evm.WizardStatusViewModel != null)
            {
                // Visibility of the status strip follows the wizard's ShowView flag.
                _header.Status.Visibility = evm.WizardStatusViewModel.ShowView ? ViewStates.Visible : ViewStates.Gone;

                // The page title replaces the header title only when its text is not blank.
                if (evm.Title != null && evm.Title.Text != null && !string.IsNullOrWhiteSpace(evm.Title.Text.Text))
                {
                    evm.WizardStatusViewModel.Title = evm.Title;
                }

                _header.DataContext = evm.WizardStatusViewModel;

                // The status context is set only when it is still empty, so an existing binding is
                // kept.
                if (_header.Status.DataContext == null)
                {
                    _header.Status.DataContext = evm.WizardStatusViewModel;
                }
            }
            else if (evm.Header != null)
            {
                if (evm.Title != null && evm.Title.Text != null && !string.IsNullOrWhiteSpace(evm.Title.Text.Text))
                {
                    evm.Header.Title = evm.Title;
                }

                _header.DataContext = evm.Header;
            }
            else if (ViewModel.Title != null)
            {
                // Reuses the current header context and only swaps its title; this branch reads
                // ViewModel rather than evm.
                var headerViewModel = _header.DataContext as HeaderViewModel;
                headerViewModel.Title = ViewModel.Title;
                _header.DataContext = headerViewModel;
            }

            // Assigning through the property triggers ConfigureBindingAndEvents.
            ButtonList = evm.Footer.ButtonList;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // IsOnScreen stays true from resume until pause or back navigation.
            ViewModel.IsOnScreen = true;
        }

        protected override void OnPause()
        {
            //set overridden transition function pair
            OverridePendingTransition(Resource.Animation.fade_out_true, Resource.Animation.slide_to_right);

            // The flag is cleared after the exit animation is set and before base.OnPause runs.
            ViewModel.IsOnScreen = false;

            base.OnPause();
        }

        public override void OnBackPressed()
        {
            // Cleared before base handling, so the view model is marked off-screen before
            // navigation goes on.
            ViewModel.IsOnScreen = false;
            base.OnBackPressed();
        }

        /// <summary>
        /// Marks the page visible, then awaits data loading; control returns to the caller at the
        /// first incomplete await.
        /// </summary>
        protected override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            ViewModel.IsOnScreen = true;
            await ViewModel.LoadDataAsync();
        }

        /// <summary>
        /// Add event for buttons list, at the end we call binding to buttons list
        /// </summary>
        /// <param name="buttonList"></param>
        private void ConfigureBindingAndEvents(ObservableCollection<ToolbarButtonViewModel> buttonList)
        {
            // The old subscription is disposed first, so a previous collection no longer triggers
            // BindButtonList.
            if (_buttonListListener != null)
            {
                _buttonListListener.Dispose();
                _buttonListListener = null;
            }

            if (buttonList != null)
            {
                // A weak subscription means the collection does not keep this activity alive.
                _buttonListListener = buttonList.WeakSubscribe(OnButtonsCollectionChanged);
            }

            // Rebinds right away, so the header matches the new list without waiting for a change
            // event.
            BindButtonList();
        }

        // Added if button list change
        private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BindButtonList();
        }

        private void BindButtonList()
        {
            // Adds the list's Send button to the header context once, with no duplicates; when the
            // list has none, removes a Send button from the header control's own ButtonList.
            var send = _buttonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Send);

            if (send != null)
            {
                var dataContext = _header.DataContext as HeaderViewModel;
                if (!dataContext.ButtonList.Any(x => x.ButtonType == ToolbarButtonType.Send))
                {
                    dataContext.ButtonList.Add(send);
                }
            }
            else
            {
                _header.ButtonList.Remove(_header.ButtonList.FirstOrDefault(x => x.ButtonType == ToolbarButtonType.Send));
            }
        }

    }

    /// <summary>
    /// Helper class for creating the ROS list.
    /// Tried moving the implementation in the base class of RosActivity and RosFragment but couldn't make it work.
    /// </summary>
    public static class RosListHelper
    {
        /// <summary>
        /// Builds the list with ROSListAdapter, no dividers and the light-theme background.
        /// ROSDetailsViewModel pages bind Items, other pages bind PageElements, and a null view
        /// model leaves ItemsSource unset.
        /// </summary>
        public static View GenerateListView(Context context, IMvxAndroidBindingContext bindingContext, PageViewModelBase viewModel, Dictionary<Type, Type> viewModelsToViewsMapper)
        {
            // Custom Adapter
            var listViewQuestions = new MvxListView(context, null, new MvxAdapter(context, bindingContext))
            {
                Adapter = ROSListAdapter.Create(context, bindingContext, viewModelsToViewsMapper),
                VerticalFadingEdgeEnabled = true,
                CacheColorHint = SharedThemeManager.LightTheme.Divider.ToDroidColor(),
                DividerHeight = 0,
                Divider = null,
                Id = Resource.Id.listView,
            };

            listViewQuestions.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            if (viewModel != null)
            {
                if (viewModel is ROS.ROSDetailsViewModel vm)
                {
                    listViewQuestions.ItemsSource = vm.Items;
                }
                else
                {
                    listViewQuestions.ItemsSource = viewModel.PageElements;
                }
            }

            return listViewQuestions;
        }
    }

    /// <summary>
    /// Fragment version of RosActivity: the same list content and IsOnScreen handling, but no
    /// header or footer.
    /// </summary>
    public abstract class RosFragment<TViewModel> : MvvmCross.Droid.Support.V4.MvxFragment<TViewModel> where TViewModel : PageViewModelBase
    {
        public new TViewModel ViewModel
        {
            get { return base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the fragment's view is the generated list.
            base.OnCreateView(inflater, container, savedInstanceState);

            return RosListHelper.GenerateListView(Context, (IMvxAndroidBindingContext)BindingContext, ViewModel, GetViewModelToViewMapper());
        }

        protected virtual Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return null;
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel.IsOnScreen = true;
        }

        public override void OnPause()
        {
            ViewModel.IsOnScreen = false;
            base.OnPause();
        }

        /// <summary>
        /// Unlike the activity, this does not set IsOnScreen; that happens only in OnResume.
        /// </summary>
        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            await ViewModel.LoadDataAsync();
        }
    }
}
