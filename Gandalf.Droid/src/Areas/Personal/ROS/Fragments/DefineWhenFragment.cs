/*
 * Hosts the when-definition page in RosContentFrame and adds it to the back stack. It tells the
 * base fragment how to render the page's message, choice and divider elements and its
 * multiple-choice header element.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.Common;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [Register("DefineWhenFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class DefineWhenFragment : RosFragment<DefineWhenViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            // The header entry is keyed on the closed generic type for RsrWhenDefinition, so a
            // header view model built over any other type argument finds no match here.
            return new Dictionary<Type, Type>()
            {
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>), typeof(MultipleHeaderChoiceView) },
                { typeof(ChoicePageElementViewModel), typeof(ChoiceView) },
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
            };
        }
    }
}
