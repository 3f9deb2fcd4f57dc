/*
 * Shows the details page for an RFTDetailsViewModel and starts LoadDetailsAsync both when the view
 * is created with a view model present and when a view model is set. Each list element's view
 * model type is mapped to the view that draws it, covering message, dispenser message and received
 * elements.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Gandalf.Droid.Areas.Personal.RFT.CellViews;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;
using System;
using System.Threading.Tasks;
using static MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    [MvxFragment(typeof(DroidActivityViewModel), Resource.Id.frameContentId, true)]
    [Register("RFTDetailsFragment")]
    public class RFTDetailsFragment : RosFragment<RFTDetailsViewModel>
    {

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Loading waits for a view model because LoadDetails calls it directly. OnViewModelSet
            // covers the case where the view model arrives later.
            if (ViewModel != null)
            {

               await LoadDetails();
            }
        }

        async Task LoadDetails()
        {
            await ViewModel.LoadDetailsAsync();
        }       

        public override async void OnViewModelSet()
        {
            await LoadDetails();
        }

        /// <summary>
        /// Elements whose view model type matches a key are drawn with the paired view type. Here
        /// ReceivedPageElementViewModel maps to ReceivedPageElementView alongside the two message
        /// types.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new System.Collections.Generic.Dictionary<Type, Type>
               {
               { typeof(MessagePageElementViewModel), typeof(MessageControl) },
               { typeof(MessageFromDispenserPageElementViewModel), typeof(MessageFromDispenserView) },
               { typeof(ReceivedPageElementViewModel), typeof(ReceivedPageElementView) }
               };
        }

       
    }
}
