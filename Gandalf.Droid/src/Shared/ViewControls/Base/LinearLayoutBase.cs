/*
 * LinearLayout base that acts as an MvvmCross binding context owner for a typed view model. The
 * constructors create the binding context when the Context holds a layout inflater. They then bind
 * at once if a data context exists, or defer binding until one is set. Bind has the subclass fill
 * a fluent binding set, applies it, and then calls the OnApplyCalled hook. DataContext is a
 * pass-through to the binding context, whose bindings are cleared on dispose.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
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
    /// </summary>
    public abstract class LinearLayoutBase<TControl, TViewModel> : LinearLayout, IMvxBindingContextOwner
        where TControl : LinearLayoutBase<TControl, TViewModel>
        where TViewModel:MvxViewModel
    {
        protected LinearLayoutBase(Context context) : base(context)
        {
            Initialize();
        }

        protected LinearLayoutBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        protected LinearLayoutBase(Context context, IAttributeSet attrs, int defStyle)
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
                // Without an IMvxLayoutInflaterHolder context, BindingContext remains null.
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }

            Gandalf.Helpers.ExceptionHelper.CatchAll(() =>
            {
                if (DataContext != null)
                {
                    // When this runs, it does so from the base constructor, before the subclass
                    // constructor body.
                    Bind();
                }
                else
                {
                    // Binding is deferred until a data context is assigned.
                    this.DelayBind(Bind);
                }
            });


        }

        protected void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            OnPrepareControl(set);
            set.Apply();
            // This runs after Apply, so an override can rely on the set's bindings being in place.
            OnApplyCalled();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);


        protected virtual void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            // Forwards the raw specs from the container to LinearLayout's standard measuring.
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
                // This runs only on managed disposal; BindingContext can be null here.
                BindingContext?.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            // Both accessors proxy the binding context, which keeps the only copy of the data
            // context.
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }



    }
}
