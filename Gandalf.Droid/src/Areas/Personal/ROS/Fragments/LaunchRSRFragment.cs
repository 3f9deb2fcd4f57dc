/*
 * Hosts the launch page in RosContentFrame, added to the back stack, with a single mapping: the
 * flow description view model is drawn by RSRFlowDescription.
 */
using System;
using Android.Runtime;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using System.Collections.Generic;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [Register("LaunchRSRFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class LaunchRSRFragment : RosFragment<LaunchViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            // Any other element type on this page has no entry in this table.
            return new Dictionary<Type, Type>()
            {
                { typeof(FlowDescriptionViewModel), typeof(RSRFlowDescription) },
            };
        }
    }
}
