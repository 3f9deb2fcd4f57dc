/*
 * Base for custom views bound with MvvmCross, where TControl is the derived class itself so that
 * binding sets are typed to it. The constructor inflates ResourceLayoutId into this frame. After
 * inflation OnInitializeControl runs, then OnPrepareControl fills a binding set, which is applied
 * at once or, if no DataContext is set yet, when one arrives. Disposing clears every binding.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Gandalf.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Shared.ViewControls
{
    public abstract class ControlBase<TControl, TViewModel> : MvxFrameControl where TControl
        : ControlBase<TControl, TViewModel>
        where TViewModel : MvxViewModel
    {
        protected readonly View InflatedView;

        protected ControlBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // ResourceLayoutId is read here, before any derived constructor body has run, so it
            // must not rely on fields of the derived class.
            InflatedView = CreateView();
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            InitializeControl();
            PrepareControl();
        }

        protected abstract void OnInitializeControl();

        /// <summary>
        /// For controls created in code, where OnFinishInflate is not called. Calling it after
        /// inflation runs both steps again and applies a second binding set.
        /// </summary>
        public void ForceInitializeOfControl()
        {
            InitializeControl();
            PrepareControl();
        }

        public virtual bool IsVisible
        {
            get
            {
                return Visibility == ViewStates.Visible;
            }

            set
            {
                if (value)
                {
                    Visibility = ViewStates.Visible;
                }
                else
                {
                    Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the DataContext is of another type; a null DataContext
        /// gives null.
        /// </summary>
        protected TViewModel ViewModel => (TViewModel)DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }

        protected virtual void InitializeControl()
        {
            ExceptionHelper.CatchAll(() =>
            {
                OnInitializeControl();
            });
        }

        protected virtual void PrepareControl()
        {
            ExceptionHelper.CatchAll(() =>
            {
                if (DataContext == null)
                {
                    // DelayBind runs Bind once a DataContext is set.
                    this.DelayBind(Bind);
                }
                else
                {
                    Bind();
                }
            });
        }

        protected void Bind()
        {
            var bindingSet = (this as TControl).CreateBindingSet<TControl, TViewModel>();
            OnPrepareControl(bindingSet);
            bindingSet.Apply();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        protected abstract int ResourceLayoutId { get; }

        private View CreateView(bool attachToRoot = true)
        {
            var inflater = CreateInflater();
            var view = inflater.Inflate(ResourceLayoutId, this);

            return view;
        }

        private LayoutInflater CreateInflater()
        {
            return LayoutInflater.From(Context);
        }
    }
}
