/*
 * Renders the contact dispenser step of the ROS flow. The attributes place the fragment in
 * RosContentFrame of the host whose view model is DroidActivityViewModel and add it to the back
 * stack. The override tells the base fragment which view type draws each element view model.
 */
using System;
using Android.Runtime;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using System.Collections.Generic;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [Register("ContactDispenserFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class ContactDispenserFragment : RosFragment<ContactDispenserViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                {typeof(MessagePageElementViewModel), typeof(MessageControl)},
                {typeof(ContactDispenserAlertViewModel), typeof(ContactDispenserAlertView)},

            };
        }

    }
}
