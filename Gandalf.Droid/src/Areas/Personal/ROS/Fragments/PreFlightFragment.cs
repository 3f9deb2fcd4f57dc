/*
 * Hosts the pre-flight page in RosContentFrame and adds it to the back stack. Its element table
 * pairs message elements with MessageControl and yes/no elements with YesNoView, so those two are
 * the only element types this fragment maps.
 */
using System;
using Android.Runtime;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using System.Collections.Generic;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    [Register("PreFlightFragment")]
    public class PreFlightFragment : RosFragment<PreFlightViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                {typeof(MessagePageElementViewModel), typeof(MessageControl)},
                {typeof(YesNoPageElementViewModel), typeof(YesNoView)},
            };
        }
    }
}
