using System;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Dialogs.ConnectionStatusDialogFragment;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Reconnect;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Fragments;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace Gandalf.Droid
{
    /// <summary>
    /// The base of every activity: shows view-model fragments, and the dialog fragments the
    /// presenter hands it over the current screen.
    /// </summary>
    public abstract class GNBaseActivity : MvxCachingFragmentCompatActivity
    {
        /// <summary>
        /// Raised when the activity is destroyed, so a dialog meant for it can go elsewhere.
        /// </summary>
        public event EventHandler DestroyCalled;

        /// <summary>
        /// The colour style of the screen, which its system bars take when it is created.
        /// </summary>
        protected virtual ColorStyles ColorStyle => ColorStyles.Light;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            UpdateUISystemColors(ColorStyle, Window.DecorView);
        }

        /// <summary>
        /// The status bar takes the style's background, the navigation bar the background of the
        /// bar along the bottom edge (the view).
        /// </summary>
        protected void UpdateUISystemColors(ColorStyles colorStyle, View view)
        {
            var theme = SharedThemeManager.GetTheme(colorStyle);
            Window.SetStatusBarColor(theme.Background.ToDroidColor());
            Window.SetNavigationBarColor((view == Window.DecorView ? theme.Background : theme.Background2).ToDroidColor());
        }

        /// <summary>
        /// Shows the dialog fragment of viewType with the view model the request loads; one
        /// dialog of a type at a time.
        /// </summary>
        public void ShowDialogFragment(MvxViewModelRequest request, Type viewType)
        {
            ShowDialog(viewType, () => Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null));
        }

        /// <summary>
        /// Dismisses the dialog fragment that shows viewModel.
        /// </summary>
        public void CloseDialogFragment(IMvxViewModel viewModel)
        {
            var dialog = SupportFragmentManager.Fragments.OfType<MvxDialogFragment>().FirstOrDefault(f => f.ViewModel == viewModel);
            dialog?.Dismiss();
        }

        /// <summary>
        /// Shows the connection-status dialog over this screen for the view model, unless it
        /// shows already (a dialog of another view model shows over the one before).
        /// </summary>
        public void ShowConnectionFragment(ConnectionStatusViewModel viewModel)
        {
            ShowDialog(typeof(ConnectionStatusDialogFragment), () => viewModel);
        }

        private void ShowDialog(Type viewType, Func<IMvxViewModel> viewModel)
        {
            var tag = viewType.FullName;
            var model = viewModel();
            if ((SupportFragmentManager.FindFragmentByTag(tag) as MvxDialogFragment)?.ViewModel == model)
            {
                return;
            }

            var dialog = (MvxDialogFragment)Activator.CreateInstance(viewType);
            dialog.ViewModel = model;
            dialog.Show(SupportFragmentManager, tag);
        }

        /// <summary>
        /// Dismisses the connection-status dialog when it shows.
        /// </summary>
        public void CloseConnectionFragment()
        {
            var dialog = SupportFragmentManager.Fragments.OfType<MvxDialogFragment>().FirstOrDefault(f => f.ViewModel is ConnectionStatusViewModel);
            dialog?.Dismiss();
        }

        /// <summary>
        /// Puts a fragment of fragmentType with the given view model into the container
        /// containerId, on the back stack (the main screen's back pops only what lies above its
        /// two injected tab roots).
        /// </summary>
        public void InjectFragment(int containerId, Type fragmentType, IMvxViewModel viewModel)
        {
            var fragment = (Fragment)Activator.CreateInstance(fragmentType);
            if (fragment is IMvxFragmentView view)
            {
                view.ViewModel = viewModel;
            }

            SupportFragmentManager.BeginTransaction().Replace(containerId, fragment, fragmentType.FullName).AddToBackStack(fragmentType.FullName).Commit();
        }

        /// <summary>
        /// The options (such as the animations) the activity a request starts from this one opens
        /// with; none unless a screen gives its own.
        /// </summary>
        public virtual Bundle GetBundleAnimationOption(MvxViewModelRequest mvxViewModelRequest)
        {
            return null;
        }

        /// <summary>
        /// The test pages go through the presenter like any other dialog.
        /// </summary>
        public void ShowTestPages()
        {
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TestPageViewModel), null, null));
        }

        protected override void OnDestroy()
        {
            DestroyCalled?.Invoke(this, EventArgs.Empty);
            base.OnDestroy();
        }
    }

    public abstract class GNBaseActivity<TViewModel> : GNBaseActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
