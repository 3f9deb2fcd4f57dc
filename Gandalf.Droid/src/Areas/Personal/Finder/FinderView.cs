/*
 * Stacks three child views on a white background: a header fixed at 55 dp at the top, a bottom
 * view at its natural height at the bottom, and a map view filling the space between. Every
 * constructor calls Initialize, which creates the children and sets up an MvvmCross binding
 * context whose bindings from FinderViewModel wait for a data context. The map's measured height
 * depends on the bottom view being measured first.
 */
using Android.Content;
using Android.Views;
using Android.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Platform;
using MvvmCross.Binding.Attributes;
using Android.Runtime;
using Android.Widget;

using Android.Graphics;
using Gandalf.ViewModels;

namespace Gandalf.Droid.Areas.Personal.Finder
{
	/// <summary>
	/// Exposes the class under this Java name so layout XML can inflate it.
	/// </summary>
	[Register("gandalf.droid.areas.personal.finder.FinderView")]
	public class FinderView : ViewGroup, IMvxBindingContextOwner
	{

		HeaderControl _headerView;
		FinderBottomView _finderBottomView;
		FinderMapView _finderMapView;

		int _headerHeight;

		public bool LocationPermissionsGranted
		{
			set { _finderMapView.LocationPermissionsGranted = value; }
			get { return _finderMapView.LocationPermissionsGranted; }
		}

		public FinderView (Context context) : base (context)
		{
			this.Initialize ();
		}

		public FinderView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			this.Initialize ();
		}

		public FinderView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			this.Initialize ();
		}

		void Initialize ()
		{
			SetBackgroundColor (Android.Graphics.Color.White);

			// Converts 55 dp to pixels for the current screen, so at a density of 2.0 the header
			// is 110 px tall.
			_headerHeight = (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, 55.0f, Context.Resources.DisplayMetrics);
			_headerView = new HeaderControl (Context);
			AddView (_headerView);
			_finderBottomView = new FinderBottomView (Context);
			AddView (_finderBottomView);

			_finderMapView = new FinderMapView (Context);
			AddView (_finderMapView);

			// The Context must implement IMvxLayoutInflaterHolder or this cast throws during
			// construction.
			this.BindingContext = new MvxAndroidBindingContext (this.Context, (IMvxLayoutInflaterHolder)this.Context, (object)null);

			// DelayBind runs this block once a data context is available, so the bindings target
			// the real FinderViewModel.
			this.DelayBind (() =>
			{
				var set = this.CreateBindingSet<FinderView, FinderViewModel> ();
				set.Bind (_headerView).To (vm => vm.Header);
				set.Bind (_finderMapView).To (vm => vm.FinderMapModel);
				set.Bind (_finderMapView).For (v => v.Annotations).To (vm => vm.HiMapAnnotationList);
				set.Bind (_finderBottomView).To (vm => vm.RViewModel);
				set.Apply ();
			});
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);

			int totalHeight = MeasureSpec.GetSize (heightMeasureSpec);
			int totalWidth = MeasureSpec.GetSize (widthMeasureSpec);

			_headerView.Measure (MeasureSpec.MakeMeasureSpec (totalWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec (_headerHeight, MeasureSpecMode.Exactly));
			// The bottom view gets an unspecified height so it reports its natural height, which
			// the map measure on the next line subtracts.
			_finderBottomView.Measure (MeasureSpec.MakeMeasureSpec (totalWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec (totalHeight, MeasureSpecMode.Unspecified));
			// For example, 1000 px total minus a 110 px header and a 200 px bottom view leaves the
			// map exactly 690 px.
			_finderMapView.Measure (MeasureSpec.MakeMeasureSpec (totalWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec (totalHeight - _finderBottomView.MeasuredHeight - _headerHeight, MeasureSpecMode.Exactly));
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			// Positions use this view's own Width and Height instead of the l, t, r, b arguments,
			// along with the bottom view's height from the last measure pass.
			_headerView.Layout (0, 0, Width, _headerHeight);
			_finderMapView.Layout (0, _headerHeight, Width, Height - _finderBottomView.MeasuredHeight);
			_finderBottomView.Layout (0, Height - _finderBottomView.MeasuredHeight, Width, Height);
		}

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose (bool disposing)
		{
			if (disposing)
				this.BindingContext.ClearAllBindings ();
			base.Dispose (disposing);
		}

		[MvxSetToNullAfterBinding]
		public virtual object DataContext
		{
			get { return this.BindingContext.DataContext; }
			set { this.BindingContext.DataContext = value; }
		}
		protected FinderViewModel ViewModel
		{
			get { return (FinderViewModel)this.DataContext; }
		}
	}
}
