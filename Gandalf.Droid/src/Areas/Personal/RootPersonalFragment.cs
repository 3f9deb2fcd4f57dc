/*
 * Hosts the fragment in a deep-navigating view pager, inflating root_personal and placing
 * PersonalFragment into womenHealthTabLayout.
 */
using Gandalf.Droid.Shared.Fragments;
using Gandalf.Droid.Shared.Base;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;

namespace Gandalf.Droid.Areas.Personal
{
    [Android.Runtime.Register("gandalf.droid.areas.personal.RootPersonalFragment")]
    public class RootPersonalFragment : DeepNavigatingViewPagerFragment
    {
        /// <summary>
        /// The layout id, container id and fragment type passed to the base fixes which fragment
        /// this root shows and where it is placed.
        /// </summary>
        public RootPersonalFragment() : base (Resource.Layout.root_personal, Resource.Id.womenHealthTabLayout, typeof(PersonalFragment))
        {            
        }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            // Runs after the base setup so the view is ready when MainActivity adjusts its bottom
            // padding; this assumes the host activity is a MainActivity.
            base.OnViewCreated(view, savedInstanceState);

            (Activity as MainActivity).UpdateBottomPadding(view);
        }
    }
}
