/*
 * Shows the details page for an RSRDetailsViewModel and starts LoadDetailsAsync when the view is
 * created with a view model and when a view model is set. Only the message and dispenser message
 * element view models are mapped to views.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Gandalf.Droid.Areas.Personal.RFT.CellViews;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;
using System;
using System.Threading.Tasks;
using static MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    [MvxFragment(typeof(DroidActivityViewModel), Resource.Id.frameContentId, true)]
    [Register("RSRDetailsFragment")]
    public class RSRDetailsFragment : RosFragment<RSRDetailsViewModel>
    {

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // LoadDetails calls the view model directly, so loading here waits until one exists.
            // OnViewModelSet handles a view model that is set afterwards.
            if (ViewModel != null)
            {

                await LoadDetails();
            }
        }

        async Task LoadDetails()
        {
            await ViewModel.LoadDetailsAsync();
        }              

        /// <summary>
        /// Each key pairs an element view model type with the view that draws it. Received elements
        /// have no entry on this page.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new System.Collections.Generic.Dictionary<Type, Type>
               {
               { typeof(MessagePageElementViewModel), typeof(MessageControl) },
               { typeof(MessageFromDispenserPageElementViewModel), typeof(MessageFromDispenserView) }                           
               };
        }
                
        public override async void OnViewModelSet()
        {
            await LoadDetails();
        }
    }
}
