/*
 * ScrollView base that owns an MvvmCross binding context and binds to a typed view model. The
 * constructors create the binding context when the Context holds a layout inflater. They then bind
 * straight away, or defer binding until a data context arrives. Bind has the subclass fill a
 * fluent binding set before it is applied, and the bindings are cleared on dispose.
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
    /// </summary>
    public abstract class ScrollViewBase<TControl, TViewModel> : ScrollView, IMvxBindingContextOwner
        where TControl : ScrollViewBase<TControl, TViewModel>
        where TViewModel:MvxViewModel
    {
        protected ScrollViewBase(Context context) : base(context)
        {
            Initialize();
        }

        protected ScrollViewBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        protected ScrollViewBase(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            var layoutInflaterHolder = Context as IMvxLayoutInflaterHolder;
            if (layoutInflaterHolder != null)
            {
                // This is skipped when the Context is not an IMvxLayoutInflaterHolder, leaving
                // BindingContext null.
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }

            ExceptionHelper.CatchAll(() =>
            {
                if (DataContext != null)
                {
                    // Bind runs from the base constructor here, before the subclass constructor
                    // body.
                    Bind();
                }
                else
                {
                    // DelayBind postpones binding until a data context is set.
                    this.DelayBind(Bind);
                }
            });


        }

        private void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            OnPrepareControl(set);
            // Apply activates all the bindings the subclass added in OnPrepareControl.
            set.Apply();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs only on managed disposal; BindingContext may be null.
                BindingContext?.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            // A pass-through to the binding context's data context.
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }


    }
}
