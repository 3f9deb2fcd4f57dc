/*
 * Shows the severity page and loads the view model's data before the base fragment's creation
 * logic runs. It maps message, severity picker, ear side picker, divider and program picker
 * element view models to their views.
 */
using Android.OS;
using Android.Runtime;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Areas.Personal.ROS.Layouts;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;
using System;
using System.Collections.Generic;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [Register("DefineSeverityFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class DefineSeverityFragment : RosFragment<DefineSeverityViewModel>
    {
        public override async void OnCreate(Bundle savedInstanceState)
        {
            // The load is skipped when no view model is attached yet. Because of the await,
            // base.OnCreate runs only after LoadDataAsync finishes, so anything the base sets up
            // during creation sees loaded data.
            if (ViewModel != null)
                await ViewModel.LoadDataAsync();
            base.OnCreate(savedInstanceState);
        }
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(SeverityPickerViewModel), typeof(SeverityPickerLayout) },
                { typeof(EarSidePickerViewModel), typeof(EarSidePickerLayout) },
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(ProgramPickerViewModel), typeof(ProgramPickerLayout) },
            };
        }
    }
}
