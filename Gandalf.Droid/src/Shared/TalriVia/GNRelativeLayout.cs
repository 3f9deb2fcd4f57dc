/*
 * A RelativeLayout that creates an MvvmCross binding context only when its Context implements
 * IMvxLayoutInflaterHolder; otherwise BindingContext stays null until assigned. The generic
 * subclass casts DataContext to its view model type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Shared.TalriVia
{
	public class GNRelativeLayout : RelativeLayout, IMvxBindingContextOwner
	{
		public GNRelativeLayout(Context context) : base(context)
		{
			Initialize();
		}

		public GNRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public GNRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			// This is a soft cast, unlike in BindableLinearLayout and BindableCardView, so a plain
			// Context leaves the view without a binding context instead of throwing.
			var inflater = Context as IMvxLayoutInflaterHolder;

			if (inflater != null)
			{
				BindingContext = new MvxAndroidBindingContext(Context, inflater);
			}
		}

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// No binding context exists if the Context lacked an inflater
				// holder.
				BindingContext?.ClearAllBindings();
			}

			base.Dispose(disposing);
		}

		[MvxSetToNullAfterBinding]
		public virtual object DataContext
		{
			// The getter returns null without a binding context, but the setter then throws
			// NullReferenceException. DataContext may therefore only be assigned once a context
			// exists.
			get => BindingContext?.DataContext;
			set => BindingContext.DataContext = value;
		}
	}

	public class GNRelativeLayout<TViewModel> : GNRelativeLayout
		where TViewModel : class, IMvxViewModel
	{
		public GNRelativeLayout(Context context) : base(context)
		{
		}

		public GNRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public GNRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// TViewModel is a class, so a null DataContext yields null, while a value of another type
		/// throws InvalidCastException.
		/// </summary>
		protected TViewModel ViewModel => (TViewModel)DataContext;
	}
}
