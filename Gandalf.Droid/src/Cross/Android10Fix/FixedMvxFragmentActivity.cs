/*
 * An MvvmCross fragment activity that owns its binding context, inflates its layout through
 * bindings and forwards Android lifecycle and window events to the view model's lifecycle calls.
 * SetContentView(int) keeps the inflated root in contentView and registers the activity as a
 * global layout listener. The first layout pass then unregisters it, clears contentView and
 * reports ViewAppeared. AttachBaseContext hands Android a base context wrapped by
 * FixedContextWrapper. The generic subclass only narrows ViewModel to a typed cast.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4.EventSource;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Droid.Views;
using MvvmCross.Platform.Exceptions;
using Android.App;
using Android.Content;

namespace Gandalf.Droid.Cross.Android10Fix
{
    [Register("gandalf.droid.cross.android10fix.FixedMvxFragmentActivity")]
    public class FixedMvxFragmentActivity : MvxEventSourceFragmentActivity, IMvxAndroidView, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Root of the last SetContentView(int). It is non-null only until the next global layout
        /// pass clears it.
        /// </summary>
        protected View contentView;

        protected FixedMvxFragmentActivity()
        {
            // DataContext and ViewModel both go through BindingContext, so it is created here. The
            // JNI constructor below never sets it.
            BindingContext =
                new MvxAndroidBindingContext(this, this);
            this.AddEventListeners();
        }

        /// <summary>
        /// Runs when the runtime wraps an existing Java object. It creates no binding context and
        /// adds no event listeners.
        /// </summary>
        protected FixedMvxFragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            // Yields null when the data context is not a view model.
            get => DataContext as IMvxViewModel;
            set
            {
                // The data context is replaced first, so OnViewModelSet already sees the new view
                // model.
                DataContext = value;
                OnViewModelSet();
            }
        }

        public void MvxInternalStartActivityForResult(Intent intent, int requestCode)
            => StartActivityForResult(intent, requestCode);

        protected virtual void OnViewModelSet()
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public override void SetContentView(int layoutResId)
        {
            // Inflating through the binding context applies the layout's bindings. The listener
            // lets OnGlobalLayout report ViewAppeared after the first layout.
            contentView = this.BindingInflate(layoutResId, null);
            contentView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            SetContentView(contentView);
        }

        protected override void AttachBaseContext(Context @base)
        {
            base.AttachBaseContext(FixedContextWrapper.Wrap(@base, this));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Null-safe because no view model may be set yet.
            ViewModel?.ViewCreated();
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            ViewModel?.ViewAppearing();
        }

        public override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Both calls are made together on detach, disappearing before disappeared.
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
        
        public void OnGlobalLayout()
        {
            if (contentView != null)
            {
                // A dead observer cannot be used, so removal is skipped but ViewAppeared is still
                // reported.
                if (contentView.ViewTreeObserver.IsAlive)
                {
                    // Below API 16 only the older RemoveGlobalOnLayoutListener name is available.
                    if ((int)Build.VERSION.SdkInt < 16)
                    {
                        contentView.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
                    }
                    else
                    {
                        contentView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                    }
                }

                // Clearing contentView makes later layout passes no-ops, so ViewAppeared is reported once
                // per SetContentView.
                contentView = null;
                ViewModel?.ViewAppeared();
            }
        }
    }

    public abstract class FixedMvxFragmentActivity<TViewModel> : FixedMvxFragmentActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            // A null view model casts to null; a view model of another type throws
            // InvalidCastException.
            get => (TViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
