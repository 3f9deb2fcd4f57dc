/*
 * Draws a plain divider row whose height, background colour and indentation come from a
 * DividerPageElementViewModel through MvvmCross bindings. Each constructor runs Initialize, which
 * fixes the indent margins in pixels and registers bindings that wait for a data context.
 * OnMeasure sizes the row from the bound CustomHeight, and OnLayout trims its edges when
 * IndentationLevel is positive.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class DividerView : Android.Views.View, IMvxBindingContextOwner
    {
        int _dividerLeftMargin;
        int _dividerRightMargin;
        
        public DividerView(Context context) : base(context)
        {
            Initialize();
        }

        public DividerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DividerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            // ApplyDimension scales by display density and the cast truncates, so at density 1.5
            // the 35 dp margin becomes 52.5 and then 52 px.
            _dividerLeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 35, Context.Resources.DisplayMetrics);
            _dividerRightMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15, Context.Resources.DisplayMetrics);
            BindView();
        }

        private void BindView()
        {
            // Context must implement IMvxLayoutInflaterHolder or this cast throws.
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<DividerView, DividerPageElementViewModel>();

                // These bindings run only once a data context is set, so until then CustomHeight
                // is 0 and the row measures zero high.
                set.Bind(this).For(v => v.CustomHeight).To(vm => vm.Height).WithConversion("DpToIntPx", Context);
                set.Bind(this).For("BackgroundColor").To(vm => vm.BackgroundColor).WithConversion("DroidColorFromColor", null);
                set.Bind(this).For(v => v.IndentationLevel).To(vm => vm.IndentationLevel);

                set.Apply();
            });
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            var height = CustomHeight;

            // A view-model height of exactly 90, compared within float.Epsilon, halves the
            // converted pixel height: a CustomHeight of 180 measures 90 high. The width is kept as
            // the base measure produced it.
            if (ViewModel != null && Math.Abs(ViewModel.Height - 90) < float.Epsilon && height > 0)
            {
                height /= 2;
            }

            SetMeasuredDimension(MeasuredWidth, height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            if (IndentationLevel > 0)
            {
                // Left is set absolutely, not offset from the left argument, while Right is pulled
                // in from its laid-out value: at density 2 an indented row spans 70 to right minus
                // 30.
                Left = _dividerLeftMargin;
                Right -= _dividerRightMargin;
            }
        }

        public int CustomHeight { get; set; }
        public int IndentationLevel { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.BindingContext.ClearAllBindings();
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get
            {
                return this.BindingContext.DataContext;
            }
            set
            {
                this.BindingContext.DataContext = value;
            }
        }

        protected DividerPageElementViewModel ViewModel
        {
            // A null data context passes through as null, which OnMeasure checks, but a data
            // context of any other type makes this cast throw.
            get { return (DividerPageElementViewModel)DataContext; }
        }
    }
}
