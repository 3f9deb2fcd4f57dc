/*
 * Hosts the RFU launch flow, rendering RfuDetailsHeaderViewModel items with RfuDetailsHeaderCell
 * and deciding what the back button does. OnBackPressed pops normally when the fragment list is
 * empty or the last fragment's type is in GoBackFragments. Otherwise it finishes the activity when
 * that fragment's type is in CloseFragments or the header holds a close button, and in any other
 * case the press is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Gandalf.Droid.Areas.Personal.RFU.CellViews;
using Gandalf.Droid.Areas.Personal.RFU.Fragments;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;

namespace Gandalf.Droid.Areas.Personal.RFU
{
    /// <summary>
    /// Rotation and screen size changes don't recreate the activity, the screen stays portrait, and
    /// SingleTop reuses an instance already at the top of the task instead of stacking a new one.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class RfuLaunchActivity : RosActivity<RfuLaunchViewModel>
    {
        
        
        readonly List<Type> GoBackFragments = new List<Type>();
        readonly List<Type> CloseFragments = new List<Type>()
        {
            typeof(RfuPreflightFragment),
            typeof(RfuChecklistFragment)
        };

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                { typeof (RfuDetailsHeaderViewModel), typeof (RfuDetailsHeaderCell) },
            };
        }

        public HeaderControl Header
        {
            get { return _header; }
        }

        public FooterControl Footer
        {
            get { return _footer; }
        }

        public override void OnBackPressed()
        {
            if (AreWeOneFirstPage() || ShouldGoBack())
            {
                base.OnBackPressed();
                return;
            }

            if (ShouldCloseActivity())
            {
                Finish();
            }
        }

        bool AreWeOneFirstPage()
        {
            // A null list, a list of only null entries, or an empty list (All returns true for no
            // elements) all count as the first page.
            if (SupportFragmentManager.Fragments == null)
            {
                return true;
            }

            if (SupportFragmentManager.Fragments.All(x => x == null))
            {
                return true;
            }

            return SupportFragmentManager.Fragments.Count == 0;
        }

        bool ShouldGoBack()
        {
            // The last entry of the fragment list is taken as the fragment now on screen.
            var fragment = SupportFragmentManager.Fragments.LastOrDefault();
            if (DidFindFragmentInList(fragment, GoBackFragments))
            {
                return true;
            }

            return false;
        }

        bool ShouldCloseActivity()
        {
            var fragment = SupportFragmentManager.Fragments.LastOrDefault();
            if (DidFindFragmentInList(fragment, CloseFragments))
            {
                return true;
            }

            if (_header.ContainsCloseButton())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only exact runtime types match, so a subclass of a listed fragment type does not; a null
        /// fragment never matches.
        /// </summary>
        bool DidFindFragmentInList(Android.Support.V4.App.Fragment currentFragment, List<Type> fragments)
        {
            if (currentFragment == null)
            {
                return false;
            }

            foreach (var fragment in fragments)
            {
                if (currentFragment.GetType() == fragment)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
