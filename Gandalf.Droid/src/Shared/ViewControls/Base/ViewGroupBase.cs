/*
 * ViewGroup base that owns an MvvmCross binding context for a typed view model and routes
 * measuring through a reusable spec container. The constructors create the binding context when
 * the Context holds a layout inflater, then bind at once or defer until a data context is set.
 * Bind fills a fluent set through the subclass, applies it, and calls OnApplyCalled. Each
 * OnMeasure pass unpacks the Android measure specs into the container and hands it to an
 * overridable overload. There, subclasses can use DecideWidth and DecideHeight to choose their
 * sizes.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Gandalf.Helpers;
using MvvmCross.Binding;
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
    public abstract class ViewGroupBase<TControl, TViewModel> : ViewGroup, IMvxBindingContextOwner
        where TControl : ViewGroupBase<TControl, TViewModel>
        where TViewModel : MvxViewModel
    {
        /// <summary>
        /// Created on the first measure and reused by every later pass, so it holds the values of
        /// the latest OnMeasure call.
        /// </summary>
        private MeasureSpecContainer _measureSpecContainer;


        protected ViewGroupBase(Context context) : base(context)
        {
            Initialize();
        }

        protected ViewGroupBase(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        protected ViewGroupBase(Context context, IAttributeSet attrs, int defStyle)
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
                // BindingContext stays null unless the Context is an IMvxLayoutInflaterHolder.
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
                    this.DelayBind(Bind);
                }
            });


        }

        protected void Bind()
        {
            var set = this.CreateBindingSet<TControl, TViewModel>();
            OnPrepareControl(set);
            set.Apply();
            // This runs after Apply, so overrides see the set's bindings in place.
            OnApplyCalled();
        }

        protected abstract void OnPrepareControl(MvxFluentBindingDescriptionSet<TControl, TViewModel> set);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Each spec packs a size and a mode into one int. Both are split out here and stored
            // alongside the raw specs.
            int specWidth = MeasureSpec.GetSize(widthMeasureSpec);
            int specHeight = MeasureSpec.GetSize(heightMeasureSpec);

            MeasureSpecMode widthMode = MeasureSpec.GetMode(widthMeasureSpec);
            MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);



            this.MeasureSpecContainer.Width = specWidth;
            this.MeasureSpecContainer.Height = specHeight;
            this.MeasureSpecContainer.WidthMeasureSpec = widthMeasureSpec;
            this.MeasureSpecContainer.HeightMeasureSpec = heightMeasureSpec;
            this.MeasureSpecContainer.WidthMode = widthMode;
            this.MeasureSpecContainer.HeightMode = heightMode;

            // Calls the container overload, which by default hands the raw specs back to
            // ViewGroup's own measuring.
            OnMeasure(this.MeasureSpecContainer);
        }

        protected int DecideWidth(MeasureSpecContainer measureSpecContainer, int desiredWidth)
        {
            return DecideSize(measureSpecContainer.WidthMode, measureSpecContainer.Width, desiredWidth);
        }

        protected int DecideHeight(MeasureSpecContainer measureSpecContainer, int desiredHeight)
        {
            return DecideSize(measureSpecContainer.HeightMode, measureSpecContainer.Height, desiredHeight);
        }

        /// <summary>
        /// Example with a spec size of 300: Exactly gives 300 whatever is desired. AtMost gives 200
        /// for a desired 200, and 300 for a desired 450. Unspecified returns the desired size
        /// unchanged.
        /// </summary>
        private int DecideSize(MeasureSpecMode measureSpecMode, int measureSize, int desiredSize)
        {
            if (measureSpecMode == MeasureSpecMode.Exactly)
            {
                return measureSize;
            }
            else if (measureSpecMode == MeasureSpecMode.AtMost)
            {
                return Math.Min(desiredSize, measureSize);
            }

            return desiredSize;
        }


        /// <summary>
        /// Overrides must record a measured size themselves, for example via SetMeasuredDimension
        /// with DecideWidth and DecideHeight, since Android requires one on every measure pass.
        /// </summary>
        protected virtual void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            base.OnMeasure(measureSpecContainer.WidthMeasureSpec, measureSpecContainer.HeightMeasureSpec);
        }

        protected virtual void OnApplyCalled()
        {
        }


        private MeasureSpecContainer MeasureSpecContainer
        {
            get
            {
                if (_measureSpecContainer == null)
                {
                    _measureSpecContainer = new MeasureSpecContainer();
                }

                return _measureSpecContainer;
            }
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
                // This runs only on managed disposal; the null check covers a missing binding
                // context.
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

    /// <summary>
    /// A plain holder for one measure pass: the sizes and modes decoded from the specs, plus the
    /// raw specs themselves.
    /// </summary>
    public class MeasureSpecContainer
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public int WidthMeasureSpec { get; set; }
        public int HeightMeasureSpec { get; set; }

        public MeasureSpecMode WidthMode { get; set; }
        public MeasureSpecMode HeightMode { get; set; }
    }
}
