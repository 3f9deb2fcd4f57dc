/*
 * WebView base that owns an MvvmCross binding context and binds to a typed view model. All
 * constructors call Init, which creates the binding context when the passed context holds a layout
 * inflater. Init then binds immediately, or defers binding until a data context is set. Bind has
 * the subclass fill a fluent binding set and applies it. ViewModel and DataContext read through
 * the binding context, whose bindings are cleared on dispose.
 */
using Android.Content;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Gandalf.Helpers;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Shared.ViewControls.Base
{
    /// <summary>
    /// https://github.com/MvvmCross/MvvmCross/wiki/Using-custom-controls
    /// https://github.com/MvvmCross-Community/MvvmCross-CirclePageIndicator/blob/master/MvvmCross.Plugins.CirclePageIndicator.Droid/CircleIndicator.cs
    /// </summary>
    public abstract class WebViewBase<TControl, TViewModel> : WebView, IMvxBindingContextOwner
        where TControl : WebViewBase<TControl, TViewModel>
        where TViewModel : MvxViewModel
    {
        protected WebViewBase(Context context) : base(context)
        {
            Init(context);
        }

        protected WebViewBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        protected WebViewBase(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init(context);
        }

        /// <summary>
        /// Init is public, so a later call builds a fresh binding context when the context
        /// qualifies, and binds or defers again.
        /// </summary>
        public void Init(Context context)
        {
            
            var layoutInflaterHolder = context as IMvxLayoutInflaterHolder;
            if (layoutInflaterHolder != null)
            {
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }


            ExceptionHelper.CatchAll(() =>
            {
                if (DataContext != null)
                {
                    // When this runs from a constructor, the subclass constructor body has not run
                    // yet.
                    Bind();
                }
                else
                {
                    // DelayBind waits for a data context before running Bind.
                    this.DelayBind(Bind);
                }
            });


        }

        private void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            // Subclass bindings go into the set here, and Apply activates them together.
            OnPrepareControl(set);
            set.Apply();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        /// <summary>
        /// The data context as the control's view model; null before one is set.
        /// </summary>
        protected TViewModel ViewModel => DataContext as TViewModel;

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings are cleared only on managed disposal; BindingContext may be null.
                BindingContext?.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }
}
