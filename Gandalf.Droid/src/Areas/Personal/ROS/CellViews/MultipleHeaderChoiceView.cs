/*
 * Draws a white header row for a multiple-choice list as a ViewGroup that measures and positions
 * its label and icon itself. It owns its MvvmCross binding context, binds Text and Icon once a
 * data context arrives, and toggles IsSelected on tap. OnMeasure fixes the row at 50dp tall and
 * the full offered width, and OnLayout then places the icon first and the label after it, both
 * vertically centred. Dispose detaches the click handler and clears the bindings.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class MultipleHeaderChoiceView : ViewGroup, IMvxBindingContextOwner
    {
        private LabelControl _text;
        private ImageControl _icon;

        private int _iconMargin;
        private int _iconToTextMargin;
        private int _height;

        public MultipleHeaderChoiceView(Context context) : base(context)
        {
            Initialize();
        }

        private void Initialize()
        {
            _iconMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);
            _iconToTextMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 8, Context.Resources.DisplayMetrics);
            _height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, Context.Resources.DisplayMetrics);
      
            _text = new LabelControl(Context);
            AddView(_text);

            _icon = new ImageControl(Context);
            Click += ToggleSelectedState;
            AddView(_icon);
          
            SetBackgroundColor(Color.White);

            BindView();
        }

        private void BindView()
        {
            // The hosting Context must implement IMvxLayoutInflaterHolder, or this cast throws
            // InvalidCastException during construction.
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<MultipleHeaderChoiceView, MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>>();
                set.Bind(_text).To(vm => vm.Text);
                set.Bind(_icon).To(vm => vm.Icon);
                set.Apply();
            });
        }

        /// <summary>
        /// Children may take at most the offered width and any height they need, but the row
        /// reports _height as its own height whatever the height spec asks, so it does not grow
        /// with a tall label.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            int width = MeasureSpec.GetSize(widthMeasureSpec);

            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
                    MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
            }
            // Width is the spec's size in every mode, so an Unspecified width spec is not treated
            // differently.
            SetMeasuredDimension(width, _height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _icon.LayoutCenterVertical(_iconMargin, MeasuredHeight, 0);
            // The label's position is computed from _icon.Right, so the icon has to be laid out
            // before it in this method.
            _text.LayoutCenterVertical(_icon.Right + _iconToTextMargin, MeasuredHeight, 0);
        }

        private void ToggleSelectedState(object sender, EventArgs e)
        {
            ViewModel.IsSelected = !ViewModel.IsSelected;
        }

        #region Implementation of IMvxBindingContextOwner
        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            // The click handler is removed on both dispose paths, but bindings are cleared only on
            // explicit disposal, following the standard dispose pattern for touching other managed
            // objects.
            Click -= ToggleSelectedState;
            if (disposing)
                BindingContext.ClearAllBindings();
            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }

        /// <summary>
        /// Casts the data context on every access; a null data context gives a null view model.
        /// </summary>
        protected ChoicePageElementViewModel ViewModel => (ChoicePageElementViewModel)DataContext;
        #endregion
    }
}
