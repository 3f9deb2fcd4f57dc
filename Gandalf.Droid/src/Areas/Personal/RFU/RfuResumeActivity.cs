/*
 * Hosts the RFU resume flow with the same back-button rules as the launch activity, and maps
 * RfuDetailsHeaderViewModel items to RfuDetailsHeaderCell. A back press pops when no fragment is
 * present or the last fragment's type is in GoBackFragments. It finishes the activity when that
 * type is in CloseFragments or the header has a close button, and does nothing otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.RFU.CellViews;
using Gandalf.Droid.Areas.Personal.RFU.Fragments;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;
using Gandalf.ViewModels;

namespace Gandalf.Droid.Areas.Personal.RFU
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class RfuResumeActivity : RosActivity<RfuResumeViewModel>
    {
        
        
        /// <summary>
        /// With no types listed here, ShouldGoBack returns false for every fragment.
        /// </summary>
        readonly List<Type> GoBackFragments = new List<Type>();
        readonly List<Type> CloseFragments = new List<Type>()
        {
            typeof(RfuPreflightFragment),
            typeof(RfuChecklistFragment)
        };

        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                { typeof (RfuDetailsHeaderViewModel), typeof (RfuDetailsHeaderCell) },
            };
        }
        

        public override void OnBackPressed()
        {
            if (AreWeOneFirstPage() || ShouldGoBack())
            {
                base.OnBackPressed();
                return;
            }

            // This point is reached only with at least one non-null fragment present; if neither
            // check passes, the press is consumed without navigating.
            if (ShouldCloseActivity())
            {
                Finish();
            }
        }

        bool AreWeOneFirstPage()
        {
            if (SupportFragmentManager.Fragments == null)
            {
                return true;
            }

            // This also covers an empty list, since All is true for a sequence with no elements.
            if (SupportFragmentManager.Fragments.All(x => x == null))
            {
                return true;
            }

            return SupportFragmentManager.Fragments.Count == 0;
        }

        bool ShouldGoBack()
        {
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

            // A close button in the header also lets back close the activity, whatever fragment is
            // on top.
            if (_header.ContainsCloseButton())
            {
                return true;
            }

            return false;
        }

        bool DidFindFragmentInList(Android.Support.V4.App.Fragment currentFragment, List<Type> fragments)
        {
            if (currentFragment == null)
            {
                return false;
            }

            foreach (var fragment in fragments)
            {
                // Exact type comparison, so subclasses of listed fragments are not matched.
                if (currentFragment.GetType() == fragment)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
