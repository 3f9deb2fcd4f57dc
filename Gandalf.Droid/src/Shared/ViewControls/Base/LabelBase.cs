/*
 * TextView base that owns an MvvmCross binding context and binds to a typed view model. Every
 * constructor runs Init, which creates the binding context when the passed context holds a layout
 * inflater. Init then binds immediately or waits for a data context. Bind lets the subclass fill a
 * fluent binding set before applying it, and disposal clears the bindings.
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
    public abstract class LabelBase<TControl, TViewModel> : TextView, IMvxBindingContextOwner
        where TControl : LabelBase<TControl, TViewModel>
        where TViewModel:MvxViewModel
    {
        protected LabelBase(Context context) : base(context)
        {
            Init(context);
        }

        protected LabelBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        protected LabelBase(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init(context);
        }

        public void Init(Context context)
        {
            // The inflater-holder check uses the context argument; the constructors pass the same
            // context the view was built with.
            var layoutInflaterHolder = context as IMvxLayoutInflaterHolder;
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
                    // With no data context yet, Bind is deferred through DelayBind until one is
                    // set.
                    this.DelayBind(Bind);
                }
            });


        }

        private void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            // The subclass must add its bindings here, before Apply activates the set.
            OnPrepareControl(set);
            set.Apply();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings are cleared only on managed disposal. The null check covers a context
                // that was not an inflater holder.
                BindingContext?.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        public virtual object DataContext
        {
            // This reads through to the binding context; there is no local copy of the data
            // context.
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }
}
