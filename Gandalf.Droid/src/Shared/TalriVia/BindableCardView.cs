/*
 * A CardView that owns an MvvmCross binding context, so bindings can target it and its
 * DataContext. ViewModel gives that DataContext cast to T.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Shared.TalriVia
{
	public class BindableCardView<T> : CardView, IMvxBindingContextOwner
	{
		public BindableCardView(Context context) : base(context)
		{
			Initialize();
		}

		public BindableCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public BindableCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			// The cast requires the Context to implement IMvxLayoutInflaterHolder; any other
			// Context throws InvalidCastException during construction.
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
		}

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Bindings are cleared only on an explicit dispose, not on the finalizer path.
				BindingContext.ClearAllBindings();
			}

			base.Dispose(disposing);
		}

		public virtual object DataContext
		{
			get => BindingContext.DataContext;
			set => BindingContext.DataContext = value;
		}

		/// <summary>
		/// A DataContext of another type throws InvalidCastException.
		/// </summary>
		protected T ViewModel => (T)DataContext;
	}
}
