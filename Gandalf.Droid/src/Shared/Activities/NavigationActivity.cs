/*
 * Base activity for wizard-style pages built on a WizardPageControl with header, frame and footer.
 * OnCreate puts the subclass's first content view in the frame, adds container frames for the
 * fragment content ids tied to this view model, and then sets the page as the content view.
 * Fragment changes, pops and closes all lead to UpdateFooterButtonsWithViewModel with the top
 * fragment's view model, or with the activity's own when none is left.
 */
using System.Linq;
using System.Reflection;
using Android.OS;
using Android.Support.V4.App;
using Android.Transitions;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Shared.Activities
{
    public abstract class NavigationActivity<TViewModel> : GNBaseActivity<TViewModel>
        where TViewModel : MvxViewModel
    {
        protected WizardPageControl _pageView;
        protected HeaderWizardStatusControl _header;
        protected FooterControl _footer;
        /// <summary>
        /// Set to false to leave a changing fragment's transitions as they are instead of applying
        /// the slide animations in OnFragmentChanging.
        /// </summary>
        protected bool AnimateTransition { get; set; } = true;

        /// <summary>
        /// Called with whichever view model now owns the screen, so subclasses refresh the footer
        /// buttons from it.
        /// </summary>
        protected abstract void UpdateFooterButtonsWithViewModel(IMvxViewModel viewModel);

        protected abstract View GetFirstContentViewToInject();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            if (_pageView == null)
            {
                _pageView = new WizardPageControl(this);
                _header = _pageView.Header;
                _footer = _pageView.Footer;
                _pageView.Frame.AddView(GetFirstContentViewToInject());
            }

            // Containers must exist in the page before any fragment transaction targets their ids.
            AddFragmentContainers();
            SetContentView(_pageView);
        }

        /// <summary>
        /// Each container that the fragments shown in this activity name (their MvxFragment
        /// attributes for its view model) and no view of the page holds, as a frame over the
        /// injected content.
        /// </summary>
        private void AddFragmentContainers()
        {
            // Scans every type in this assembly; a fragment counts when its
            // ParentActivityViewModelType is TViewModel or a base type of it. Distinct keeps one
            // container per id even if several fragments share it.
            var ids = typeof(NavigationActivity<>).Assembly.GetTypes()
                .SelectMany(t => t.GetCustomAttributes<MvxFragmentAttribute>(false))
                .Where(a => a.ParentActivityViewModelType.IsAssignableFrom(typeof(TViewModel)))
                .Select(a => a.FragmentContentId).Distinct();
            // Ids already present in the page, such as one from the injected content, get no extra
            // frame; ToList finishes this check before any frame is added.
            foreach (var id in ids.Where(id => _pageView.FindViewById(id) == null).ToList())
            {
                _pageView.Frame.AddView(new FrameLayout(this) { Id = id });
            }
        }

        public override void OnBackPressed()
        {
            if (MvxSingleton<IMvxMainThreadDispatcher>.Instance is IGNViewDispatcher ignDispatcher)
            {
                // Passes the dispatcher the activity view model and the view model type of the top
                // cached fragment, or null when no fragment is cached, before the base handles the
                // back press.
                ignDispatcher.OnDroidBackPressed(ViewModel, GetCurrentCacheableFragmentsInfo().LastOrDefault()?.ViewModelType);
            }

            base.OnBackPressed();
        }

        public override void OnFragmentChanged(IMvxCachedFragmentInfo fragmentInfo)
        {
            base.OnFragmentChanged(fragmentInfo);
            UpdateFooterButtonsFromFragment(fragmentInfo);
        }

        public override void OnFragmentPopped(System.Collections.Generic.IList<IMvxCachedFragmentInfo> currentFragmentsInfo)
        {
            base.OnFragmentPopped(currentFragmentsInfo);
            UpdateFooterButtonsBasedOnFragmentClose(currentFragmentsInfo);
        }

        protected override void CloseFragment(string tag, int contentId)
        {
            base.CloseFragment(tag, contentId);
            UpdateFooterButtonsBasedOnFragmentClose(GetCurrentCacheableFragmentsInfo());
        }

        protected void UpdateFooterButtonsBasedOnFragmentClose(System.Collections.Generic.IList<IMvxCachedFragmentInfo> currentFragmentsInfo)
        {
            // With no fragment left, the activity's own view model drives the footer.
            if (currentFragmentsInfo == null || currentFragmentsInfo.Count == 0)
            {
                UpdateFooterButtonsWithViewModel(ViewModel);
            }
            else if (currentFragmentsInfo != null && currentFragmentsInfo.Count >= 1)
            {
                // The page now on top comes over the others again.
                FindViewById(currentFragmentsInfo[currentFragmentsInfo.Count - 1].ContentId)?.BringToFront();
                UpdateFooterButtonsFromFragment(currentFragmentsInfo[currentFragmentsInfo.Count - 1]);
            }
        }

        protected void UpdateFooterButtonsFromFragment(IMvxCachedFragmentInfo fragmentInfo)
        {
            // Any missing link in the chain of fragment info, cached fragment and view model
            // leaves the footer as it is.
            if (fragmentInfo == null)
                return;

            if (fragmentInfo?.CachedFragment == null)
                return;

            if (fragmentInfo?.CachedFragment?.ViewModel == null)
                return;

            UpdateFooterButtonsWithViewModel(fragmentInfo.CachedFragment.ViewModel);
        }

        public override void OnFragmentChanging(IMvxCachedFragmentInfo fragmentInfo, FragmentTransaction transaction)
        {
            base.OnFragmentChanging(fragmentInfo, transaction);
            if (fragmentInfo == null)
                return;

            // The page shown comes over the pages of the other containers.
            FindViewById(fragmentInfo.ContentId)?.BringToFront();

            // Fragments of type BaseSlideInOutFragment get no transitions set here.
            if (fragmentInfo.CachedFragment is BaseSlideInOutFragment)
                return;

            if (AnimateTransition)
            {
                // The fragment slides in from the right, slides out to the left when another
                // replaces it, and slides back out to the right when popped.
                var newFragment = fragmentInfo.CachedFragment as Fragment;
                newFragment.ExitTransition = new Slide(GravityFlags.Left);
                newFragment.EnterTransition = new Slide(GravityFlags.Right);
                newFragment.ReturnTransition = new Slide(GravityFlags.Right);
            }
        }
    }
}
