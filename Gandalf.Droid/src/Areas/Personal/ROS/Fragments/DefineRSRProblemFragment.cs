/*
 * Hosts the define-problem page in RosContentFrame, added to the back stack. It maps the page's
 * message, choice and divider element view models to the controls that draw them.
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
    [Register("DefineRSRProblemFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class DefineRSRProblemFragment : RosFragment<DefineProblemViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            // A new dictionary is built on each call, and an element view model type missing from
            // it has no view listed here.
            return new Dictionary<Type, Type>()
            {
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(ChoicePageElementViewModel), typeof(ChoiceView) },
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
            };
        }
    }
}
