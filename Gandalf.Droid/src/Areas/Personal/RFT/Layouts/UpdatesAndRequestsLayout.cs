/*
 * Builds in code the updates-and-requests screen: a segmented Open/Closed switch above a bound
 * list of package rows. The constructor creates both children and maps the page-element view model
 * type to PackageLayout. OnPrepareControl binds the list to the view model's PageElements, sets up
 * the segment view model and wires the switch to the view model's filter. Segment badges are
 * recounted at start and on every collection change, and a tap on the list collapses delete
 * buttons. Dispose detaches the handlers and the collection subscription.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Utils;
using Gandalf.ROS.UpdatesAndRequests;
using Gandalf.ViewModels.Common;
using Java.Interop;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform.WeakSubscription;
using System;
using System.Collections.Specialized;

namespace Gandalf.Droid.Areas.Personal.RFT.Layouts
{
	using ViewModels.Droid;
	public class UpdatesAndRequestsLayout : ViewGroupBase<UpdatesAndRequestsLayout, UpdatesAndRequestsViewModel>
	{
		#region Fields

		private readonly SegmentedControl SegmentedControl;
		private ViewModels.Common.SegmentedViewModel segmentsVM;
		private MvxNotifyCollectionChangedEventSubscription pageElementsSubscription;
		private readonly GNTouchHelper TouchHelper;
		private readonly int SegmentedControlHeight;
		private readonly int SegmentedControlLeftRightPadding;
		private readonly int SegmentedControlTopPadding;

		#endregion

		#region Properity

		public MvxListView Content { get; }

		#endregion

		#region Constructor

		public UpdatesAndRequestsLayout(Context context) : base(context)
		{
			// Converts 36, 54 and 5 density-independent units to pixels once here; OnMeasure and
			// OnLayout reuse these values on every pass.
			SegmentedControlHeight = context.GetPxValue(36);
			SegmentedControlLeftRightPadding = context.GetPxValue(54);
			SegmentedControlTopPadding = context.GetPxValue(5);

			// Segmented Control
			SegmentedControl = new SegmentedControl(context) { Id = Resource.Id.titleSegmentedControl };
			AddView(SegmentedControl);

			// Content
			var templateDictionary = new System.Collections.Generic.Dictionary<Type, Type>
			{
				{typeof(UpdateAndRequestPageElementViewModel), typeof(PackageLayout)}
			};
			// The dictionary tells the generated list which row layout to build for each item view
			// model type; UpdateAndRequestPageElementViewModel is the only type mapped.
			Content = (MvxListView)RosListHelper.GenerateListView(context, (IMvxAndroidBindingContext)BindingContext, null, templateDictionary);
			AddView(Content);

			TouchHelper = new GNTouchHelper(Context, true);
			// The touch is observed but not consumed, because ShrinkDeleteButtons sets Handled to
			// false, so scrolling and row taps still reach the list.
			Content.Touch += ShrinkDeleteButtons;
		}

		#endregion
		#region Overrides

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var height = MeasureSpec.GetSize(heightMeasureSpec);
			var width = MeasureSpec.GetSize(widthMeasureSpec);
			// The segment width is the full width minus the side padding on both edges. For
			// example, a 1080 px wide view at 3x density gives 1080 − 2×162 = 756 px.
			var segmentWidthMeasureSpec = ((width - (SegmentedControlLeftRightPadding * 2)));
			var segmentMeasureSpec = MeasureSpec.MakeMeasureSpec(segmentWidthMeasureSpec, MeasureSpecMode.Exactly);

			SegmentedControl.Measure(segmentMeasureSpec, MeasureSpec.MakeMeasureSpec(SegmentedControlHeight, MeasureSpecMode.Exactly));
			// The list is measured with exactly the height left over after the segment control's
			// measured height.
			var contentHeightMeasureSpec = MeasureSpec.MakeMeasureSpec(height - SegmentedControl.MeasuredHeight, MeasureSpecMode.Exactly);
			Content.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), contentHeightMeasureSpec);

			SetMeasuredDimension(width, height);
		}

		#endregion

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var segmentTop = SegmentedControlTopPadding;
			var segmentLeft = SegmentedControlLeftRightPadding;
			var segmentRight = MeasuredWidth - SegmentedControlLeftRightPadding;
			var segmentBottom = SegmentedControl.MeasuredHeight + SegmentedControlTopPadding;
			SegmentedControl.Layout(segmentLeft, segmentTop, segmentRight, segmentBottom);
			// The segment sits one top padding below the view's top edge, and the list starts a
			// further padding below the segment and runs to the bottom edge. At 3x density, the
			// segment spans 15 to 123 px and the list starts at 138 px.
			Content.Layout(0, SegmentedControl.Bottom + SegmentedControlTopPadding, MeasuredWidth, MeasuredHeight);
		}

		protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<UpdatesAndRequestsLayout, UpdatesAndRequestsViewModel> set)
		{
			Content.ItemsSource = ViewModel.PageElements;
			// Segment 0 is Open and segment 1 is Closed; when there is no view model, Open is
			// selected.
			int activeSegment = ViewModel == null || ViewModel.ActiveItemFilter == UpdatesAndRequestsViewModel.ItemFilter.OpenFilter ? 0 : 1;
			segmentsVM = SegmentedViewModel.CreateActiveClosed(activeSegment);
			SegmentedControl.LeftPressed += ShowActiveFilter;
			SegmentedControl.RightPressed += ShowClosedFilter;
			SegmentedControl.DataContext = segmentsVM;

			// This sets the badges once for the initial contents; the subscription below keeps
			// them current.
			UpdateSegmentsBadges();
			// Recounts the badges whenever the list contents change. The subscription is weak, so
			// the list does not keep this layout alive, and it is disposed in Dispose.
			pageElementsSubscription = ViewModel.PageElements.WeakSubscribe(OnPageElementsChanged);
		}

		private void OnPageElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateSegmentsBadges();
		}

		private void ShowActiveFilter(object sender, EventArgs e)
		{
			if (ViewModel != null)
			{
				ViewModel.ActiveItemFilter = UpdatesAndRequestsViewModel.ItemFilter.OpenFilter;
			}
		}

		private void ShowClosedFilter(object sender, EventArgs e)
		{
			if (ViewModel != null)
			{
				ViewModel.ActiveItemFilter = UpdatesAndRequestsViewModel.ItemFilter.ClosedFilter;
			}
		}

		private void ShrinkDeleteButtons(object sender, View.TouchEventArgs e)
		{
			// Only a touch that the helper counts as a click collapses the delete buttons; drags
			// and scrolls do not.
			if (TouchHelper.IsClick(e))
			{
				ViewModel?.ShrinkDeletButtonsCommand.Execute();
			}
			e.Handled = false;
		}

		private void UpdateSegmentsBadges()
		{
			if (ViewModel == null)
			{
				return;
			}

			var openCount = ViewModel.GetBadgeCount(UpdatesAndRequestsViewModel.ItemFilter.OpenFilter);
			var closedCount = ViewModel.GetBadgeCount(UpdatesAndRequestsViewModel.ItemFilter.ClosedFilter);
			// A segment shows "!" when its filter has at least one badge count and an empty badge
			// otherwise; the count itself is never displayed.
			segmentsVM.Items[0].Badge = openCount > 0 ? new StringsIds(UITestIDs.NoticeOpenCount, "!") : new StringsIds();
			segmentsVM.Items[1].Badge = closedCount > 0 ? new StringsIds(UITestIDs.NoticeCloseCount, "!") : new StringsIds();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Handlers are detached only on an explicit dispose, which also ends the badge updates
			// from the collection.
			if (disposing)
			{
				SegmentedControl.LeftPressed -= ShowActiveFilter;
				SegmentedControl.RightPressed -= ShowClosedFilter;
				Content.Touch -= ShrinkDeleteButtons;
				pageElementsSubscription?.Dispose();
			}
		}
	}
}
