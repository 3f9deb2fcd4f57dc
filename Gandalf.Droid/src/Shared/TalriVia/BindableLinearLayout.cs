/*
 * A LinearLayout that owns an MvvmCross binding context and exposes its DataContext for binding.
 * The generic subclass adds ViewModel, which casts the DataContext to TViewModel and throws if the
 * value is of another type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Home.TopCarousel;
using Gandalf.Droid.Shared.Factories;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Shared.TalriVia
{
	public class BindableLinearLayout : LinearLayout, IMvxBindingContextOwner
	{
		public BindableLinearLayout(Context context) : base(context)
		{
			Initialize();
		}

		public BindableLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public BindableLinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			// Requires the Context to implement IMvxLayoutInflaterHolder; otherwise construction
			// throws InvalidCastException.
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
			this.CreateBindingContext();
		}

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// On an explicit dispose, bindings are cleared before the base view is released.
				BindingContext.ClearAllBindings();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// MvvmCross sets a property with this attribute back to null when its binding is cleared.
		/// </summary>
		[MvxSetToNullAfterBinding]
		public virtual object DataContext
		{
			get => BindingContext.DataContext;
			set => BindingContext.DataContext = value;
		}
	}

	public class BindableLinearLayout<TViewModel> : BindableLinearLayout
	{
		public BindableLinearLayout(Context context) : base(context)
		{
		}

		public BindableLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public BindableLinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// A null DataContext gives null for reference types but throws for value types.
		/// </summary>
		protected TViewModel ViewModel => (TViewModel)DataContext;
	}
}
