/*
 * Inflates the package-details screen into the activity's content frame and gives its recycler
 * list a selector that chooses a row layout by model type. OnCreateView inflates the bound layout,
 * finds the MvxRecyclerView and attaches the selector. For each item, the selector returns a
 * layout resource id as the view type, and the recycler maps that view type straight back to the
 * layout it inflates. Title models get the title-row layout, value models get the value-row
 * layout, and any other item type throws.
 */
#region using

using System;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Extensions;
using Android.Graphics;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Binding.Droid.BindingContext;
using Android.OS;

#endregion

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    using Gandalf.ROS.UpdatesAndRequests;
    using MvvmCross.Droid.Support.V7.RecyclerView;
    using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
    using ViewModels.Droid;

    [MvxFragment(typeof(DroidActivityViewModel),
                 Resource.Id.content_frame,
                 true)]
    [Register("RftPackageDetailsForDebuggingPurposeView")]
    public class RftPackageDetailsForDebuggingPurposeView :
        MvxFragment<RftPackageDetailsForDebuggingPurposeViewModel>
    {
        #region Overrides

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflates with MvvmCross binding so the layout's bindings attach to this fragment's
            // view model. attachToRoot is false because the fragment manager adds the returned
            // view to the container itself.
            var ignored = this.BindingInflate(
                                  Resource.Layout.RftPackageDetailsScreen,
                                  container,
                                  false);

            var rv_rftDetailsList = ignored.FindViewById<MvxRecyclerView>(Resource.Id.RftPackageDetailsRecyclerView);
            rv_rftDetailsList.ItemTemplateSelector = new RftPackageDetailsForDebuggingPurposeTemplateSelector();

            return ignored;
        }

        #endregion
    }

    public class RftPackageDetailsForDebuggingPurposeTemplateSelector : IMvxTemplateSelector
    {
        #region IMvxTemplateSelector Implementation

        public int ItemTemplateId
        {
            get;
            set;
        }

        /// <summary>
        /// The view type returned here is itself a layout resource id, which lets GetItemLayoutId
        /// hand it back unchanged without a lookup table.
        /// </summary>
        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject is RftPackageDetailsForDebuggingPurposeTitleModel) return Resource.Layout.RftPackageDetailsScreenTitleItem;
            if (forItemObject is RftPackageDetailsForDebuggingPurposeValueModel) return Resource.Layout.RftPackageDetailsScreenValueItem;
            // An item that is neither model type fails loudly here rather than being drawn with
            // the wrong row layout.
            throw new ArgumentOutOfRangeException(nameof(forItemObject), "Undefined model type!");
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        #endregion
    }
}
