/*
 * ImageView base that owns an MvvmCross binding context and binds to a typed view model. Each
 * constructor calls Init, which creates the binding context when the Context holds a layout
 * inflater. Init then binds at once, or defers Bind until a data context is set. Bind has the
 * subclass fill a fluent binding set and applies it, and the bindings are cleared on dispose.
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
    public abstract class ImageBase<TControl, TViewModel> : ImageView, IMvxBindingContextOwner
        where TControl : ImageBase<TControl, TViewModel>
        where TViewModel: MvxViewModel
    {
        protected ImageBase(Context context) : base(context)
        {
            Init(context);
        }

        protected ImageBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        protected ImageBase(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init(context);
        }

        /// <summary>
        /// Init is public, so it can be called again. Each call replaces BindingContext when the
        /// context qualifies, and binds or defers again.
        /// </summary>
        public void Init(Context context)
        {
            var layoutInflaterHolder = Context as IMvxLayoutInflaterHolder;
            if (layoutInflaterHolder != null)
            {
                BindingContext = new MvxAndroidBindingContext(Context, layoutInflaterHolder);
            }

            ExceptionHelper.CatchAll(() =>
            {
                if (DataContext != null)
                {
                    Bind();
                }
                else
                {
                    // DelayBind postpones Bind until a data context is assigned.
                    this.DelayBind(Bind);
                }
            });
        }

        private void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            // The subclass adds its bindings here, and Apply then activates the whole set.
            OnPrepareControl(set);
            set.Apply();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        public IMvxBindingContext BindingContext { get; set; }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs only on managed disposal. BindingContext may be null if the Context
                // held no layout inflater.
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
