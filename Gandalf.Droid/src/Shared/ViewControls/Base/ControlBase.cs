/*
 * Base for MvvmCross frame controls that inflate their own layout and bind to a typed view model.
 * The constructor inflates ResourceLayoutId into the control. After XML inflation, or on an
 * explicit ForceInitializeOfControl call, OnInitializeControl runs and then the bindings are
 * prepared. Binding happens at once when a data context exists, or waits until one arrives. Bind
 * builds a fluent set that the subclass fills before it is applied, and the bindings are cleared
 * on dispose.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Gandalf.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Shared.ViewControls.Base
{
    public abstract class ControlBase<TControl, TViewModel> : MvxFrameControl
        where TControl : ControlBase<TControl, TViewModel>
        where TViewModel : MvxViewModel
    {
        protected readonly View InflatedView;

        /// <summary>
        /// ResourceLayoutId is read here, from the base constructor, so a subclass must return it
        /// without relying on fields set in its own constructor body.
        /// </summary>
        protected ControlBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InflatedView = CreateView(attachToRoot: true);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            // OnInitializeControl runs before OnPrepareControl, so the bindings can refer to
            // anything it sets up.
            InitializeControl();
            PrepareControl();
        }

        /// <summary>
        /// Use this when the control was inflated in code and not in xml
        /// </summary>
        public void ForceInitializeOfControl()
        {
            InitializeControl();
            PrepareControl();
        }

        public virtual bool IsVisible
        {
            get { return Visibility == ViewStates.Visible; }
            set
            {
                // False maps to Gone rather than Invisible, so the hidden control also gives up
                // its layout space. The getter is true only for Visible.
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

        protected TViewModel ViewModel
        {
            get
            {
                // This is a direct cast: null stays null, but a data context of another type
                // throws InvalidCastException.
                return (TViewModel)DataContext;
            }
        }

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
                if (DataContext != null)
                {
                    Bind();
                }
                else
                {
                    // There is no data context yet, so Bind is deferred through DelayBind until
                    // one is set.
                    this.DelayBind(Bind);
                }
            });

        }

        protected void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            // The subclass adds its bindings to the set here, and Apply then activates them all
            // together.
            OnPrepareControl(set);
            set.Apply();
        }

        /// <summary>
        /// Resource Id of layout to inflate.
        /// </summary>
        protected abstract int ResourceLayoutId { get; }

        protected abstract void OnInitializeControl();

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        /// <summary>
        /// Create view from layout resource.
        /// </summary>
        /// <param name="attachToRoot">Attaches inflated layout to root element</param>
        /// <returns></returns>
        private View CreateView(bool attachToRoot = true)
        {
            // Default inflater
            var inflater = CreateInflater();

            // Return inflated object
            return inflater.Inflate(ResourceLayoutId, this); // attachToRoot doesnt matter anymore; ALWAYS uytach
        }

        /// <summary>
        /// Create default inflater
        /// </summary>
        /// <returns></returns>
        private LayoutInflater CreateInflater()
        {
            return LayoutInflater.From(Context);
        }
    }
}
