/*
 * FrameLayout base that makes itself an MvvmCross binding context owner and binds to a typed view
 * model. Every constructor creates a binding context when the Context is an
 * IMvxLayoutInflaterHolder. It then either binds immediately or defers Bind until a data context
 * arrives. Bind lets the subclass fill a fluent binding set, applies it, and then calls the
 * OnApplyCalled hook. DataContext reads and writes straight through to the binding context, whose
 * bindings are cleared on dispose.
 */
using Android.Content;
using Android.Util;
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
    public abstract class FrameLayoutBase<TControl, TViewModel> : FrameLayout, IMvxBindingContextOwner
        where TControl : FrameLayoutBase<TControl, TViewModel>
        where TViewModel : MvxViewModel
    {
        protected FrameLayoutBase(Context context) : base(context)
        {
            Initialize();
        }

        protected FrameLayoutBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        protected FrameLayoutBase(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetupBinding();
        }

        private void SetupBinding()
        {
            var layoutInflaterHolder = Context as IMvxLayoutInflaterHolder;
            if (layoutInflaterHolder != null)
            {
                // Only a context that holds an MvvmCross layout inflater gets a binding context;
                // otherwise BindingContext stays null.
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }

            ExceptionHelper.CatchAll(() =>
            {
                if (DataContext != null)
                {
                    // When Bind runs here it does so from the base constructor, so the subclass's
                    // own constructor body has not run yet.
                    Bind();
                }
                else
                {
                    this.DelayBind(Bind);
                }
            });

        }

        protected void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            OnPrepareControl(set);
            set.Apply();
            // This is called after Apply, so an override sees the bindings in the set already in
            // place.
            OnApplyCalled();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);


        protected virtual void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            // Passes the packed raw measure specs back to FrameLayout's own measuring.
            base.OnMeasure(measureSpecContainer.WidthMeasureSpec, measureSpecContainer.HeightMeasureSpec);
        }

        protected virtual void OnApplyCalled()
        {
        }

        /// <summary>
        /// The data context as the control's view model; null before one is set.
        /// </summary>
        protected TViewModel ViewModel => DataContext as TViewModel;

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings are cleared only on managed disposal. The null check covers controls
                // whose Context gave no binding context.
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
