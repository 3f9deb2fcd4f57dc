/*
 * Shows the summary page, mapping message, large text entry and text entry elements to their
 * views. Once the view exists, it binds two spinner properties on the hosting RSRActivity to the
 * view model. It also reloads the view model's data every time the fragment resumes.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Activities;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Extensions;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Common.Pages;
using System.Collections.Generic;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    [Register("SummaryFragment")]
    public class SummaryFragment : RosFragment<SummaryPageViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type>()
            {
                {typeof(MessagePageElementViewModel), typeof(MessageControl)},
                {typeof(LargeTextEntryPageElementViewModel), typeof(LargeTextEntryView)},
                {typeof(TextEntryPageElementViewModel), typeof(TextEntryView)},
            };
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The bindings target the activity, so they are made only when this fragment sits
            // inside an RSRActivity. In any other host the spinner is left alone.
            var rsrActivity = Activity as RSRActivity;
            if (rsrActivity != null)
            {
                // This is bound before ShowSpinner so the activity already knows whether to use
                // the footer's or the header's right-hand button when IsBusy pushes a value.
                this.CreateBinding(rsrActivity).For(v => v.ShowSpinnerOnLastButton).To((SummaryPageViewModel vm) => vm.ShowSpinnerOnLastButton).Apply();
                this.CreateBinding(rsrActivity).For(v => v.ShowSpinner).To((SummaryPageViewModel vm) => vm.IsBusy).Apply();
            }
        }

        public override async void OnResume()
        {
            base.OnResume();
            // This runs on every resume, not only the first, so returning to this page refreshes
            // the summary.
            await ViewModel.LoadDataAsync();
        }

        /// <summary>
        /// Left empty, so nothing runs here when the view model is set.
        /// </summary>
        public override void OnViewModelSet()
        {
        }
    }
}
