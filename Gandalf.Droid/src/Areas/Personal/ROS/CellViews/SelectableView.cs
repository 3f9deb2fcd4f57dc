/*
 * Builds a tappable tile with a bound icon and label on top of a GradientDrawable that serves as
 * its background. Bindings from a ToggleViewModel push visibility, border width, colour, corner
 * radius, fill and selection into the view, and the border setters forward straight into the
 * drawable. Label placement is chosen only after the bindings are applied, because it depends on
 * whether the view model carries an image. A tap flips the view model's IsSelected, and the view's
 * own flag follows through the binding.
 */
using System;
using Android.Content;
using Gandalf.Droid.Shared.TalriVia;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.Common;
using Android.Graphics;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class SelectableView : GNRelativeLayout<ToggleViewModel>
    {
        private ImageControl _icon;
        private LabelControl _text;

        GradientDrawable _border;

        int _height;
        int _topBottomPadding;

        bool _isSelected;

        public SelectableView(Context context) : base(context)
        {
            Initialize();
        }
        
        void Initialize()
        {
            // Converted to whole pixels, so at density 2 the minimum height is 108 px and the
            // vertical padding is 12 px.
            _height = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 54, Context.Resources.DisplayMetrics);
            _topBottomPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 6, Context.Resources.DisplayMetrics);

            this.SetMinimumHeight(_height);

            // The label's Below rule in SetupLayouts refers to _icon.Id, so the icon needs a real
            // id, while the label can take -1.
            _icon = this.InitAndAdd<ImageControl>(Resource.Id.ros_selectable_icon, null);
            _text = this.InitAndAdd<LabelControl>(-1, null);

            _border = new GradientDrawable();
            _border.SetShape(ShapeType.Rectangle);
            
            Background = _border;
            Click += ToggleSelectedState;

            BindView();
        }

        /// <summary>
        /// With an image, the label sits under the icon and pads its bottom to mirror the icon's
        /// top padding. Without one, it fills the tile and centres vertically with a small inset.
        /// </summary>
        private void SetupLayouts()
        {
            _icon.AddRelativeLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                .AppendRule(LayoutRules.AlignParentTop);
                
            _icon.SetPadding(0, _topBottomPadding, 0, 0);
            
            if (ViewModel != null && ViewModel.ImageViewModel != null)
            {
                _text.AddRelativeLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    .AppendRule(LayoutRules.Below, _icon.Id);

                _text.SetPadding(0, 0, 0, _topBottomPadding);
            }
            else
            {
                _text.AddRelativeLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    .AppendRule(LayoutRules.CenterVertical);
                _text.SetPadding(0, Context.GetPxValue(2), 0, Context.GetPxValue(2));
            }
        }

        private void BindView()
        {
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<SelectableView, ToggleViewModel>();

                set.Bind(_text).To(vm => vm.TextViewModel);
                set.Bind(_icon).To(vm => vm.ImageViewModel);
                set.Bind().For("Visible").To(vm => vm.IsEnabled);

                // BorderColor's setter reads BorderWidth when it calls SetStroke, so the width
                // must arrive before the colour, and a later width change alone leaves the stroke
                // as it was.
                set.Bind(this).For(v => v.BorderWidth).To(vm => vm.BorderWidth).WithConversion("DpToIntPx", Context);
                set.Bind(this).For(v => v.BorderColor).To(vm => vm.BorderColor);
                set.Bind(this).For(v => v.BorderRadius).To(vm => vm.CornerRadius).WithConversion("DpToFloatPx", Context);
                set.Bind(this).For(v => v.CustomBackgroundColor).To(vm => vm.BackgroundColor);
                set.Bind(this).For(v => v.IsSelected).To(vm => vm.IsSelected);

                set.Apply();

                // Runs after Apply so that ViewModel is available when the label layout is chosen.
                SetupLayouts();
            });
        }

        void ToggleSelectedState(object sender, EventArgs e)
        {
            // A view model must be set by the first tap or this line throws. _isSelected changes
            // only through the IsSelected binding, not here.
            ViewModel.IsSelected = !ViewModel.IsSelected;
        }

        public Android.Graphics.Color CustomBackgroundColor
        {
            // Like BorderColor and BorderRadius, the getter returns a fixed value rather than the
            // drawable's state, and only the setter has an effect.
            get => Android.Graphics.Color.White;
            set => _border.SetColor(value);
        }

        public int BorderWidth { get; set; }
        public Android.Graphics.Color BorderColor
        {
            get => Android.Graphics.Color.White;
            set => _border.SetStroke(BorderWidth, value);
        }

        public float BorderRadius
        {
            get => 0f;
            set => _border.SetCornerRadius(value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => _isSelected = value;
        }
    }
}
