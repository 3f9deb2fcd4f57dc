/*
 * A clickable button view that holds an icon, a label and a hidden animated spinner, and binds
 * them to a ButtonViewModel through MvvmCross fluent bindings. Bound color and border values
 * rebuild the stroke of one GradientDrawable, which becomes the background while ShowBorder is
 * true, and ImageSrc reloads and tints the icon. Once bindings have applied, children get padding
 * according to whether there is text only, an icon only, or both, and which side the icon sits on.
 * OnMeasure and OnLayout follow the same branches, right-aligning an icon-and-text pair.
 * ShowSpinner and HideSpinner draw the spinner over the label's bounds and dim or restore the
 * label.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Utils;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using System;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/ButtonControl")]
    public class ButtonControl : ViewGroupBase<ButtonControl, ButtonViewModel>
    {
        /// <summary>
        /// Shared background for the border: transparent fill, with the stroke rebuilt by
        /// SetupColors; it is assigned as Background only while ShowBorder is true.
        /// </summary>
        private readonly GradientDrawable BorderDrawable = new GradientDrawable();
        /// <summary>
        /// Kept Gone until ShowSpinner; OnLayout places it over the label's bounds.
        /// </summary>
        private ImageControl _spinner;
        private string _imageSrc;
        /// <summary>
        /// These three paddings are pixel values converted from dp once in Initialize.
        /// </summary>
        private int _leftRightPadding;
        private int _topBottomPadding;
        private int _iconLabelPadding;
        private bool _showBorder;
        /// <summary>
        /// Loads the _imageSrc name into Icon; SetupIcon calls it before it inspects Icon.Drawable.
        /// </summary>
        private ImageSrcBinding _imageSrcBinding;
        private GNColor _normalColor;
        private GNColor _pressedColor;
        private GNColor _disabledColor;
        private GNColor _borderColor;
        private float _borderCornerRadius;
        private float _borderWidth;

        public ButtonControl(Context context) : base(context)
        {
            // Every constructor funnels into Initialize, so children and paddings exist before any
            // binding can set a property.
            Initialize();
        }

        public ButtonControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ButtonControl(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Clickable = true;
            // Converts dp to pixels for this screen: 15 dp at density 2.0 gives 30 px, and the int
            // cast truncates any fraction.
            _leftRightPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15, Context.Resources.DisplayMetrics);
            _topBottomPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
            _iconLabelPadding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 2, Context.Resources.DisplayMetrics);

            Icon = new ImageControl(Context);
            Icon.SetScaleType(ImageView.ScaleType.Center);
            Label = new LabelControl(Context);

            // The spinner is created before Icon and Label and starts hidden, so it only appears
            // through ShowSpinner.
            _spinner = this.InitAndAdd<ImageControl>(-1, null);
            _spinner.Visibility = ViewStates.Gone;
            _spinner.SetImageResource(Resource.Drawable.buttoncontrol_spinner);
            // The content description is the drawable's resource entry name.
            _spinner.ContentDescription = _spinner.Resources.GetResourceEntryName(Resource.Drawable.buttoncontrol_spinner);
            _spinner.TintImage(SharedThemeManager.DarkTheme.Brand.ToDroidColor());
            // Icon and label take their pressed and enabled state from the button, so state-based
            // tints follow presses on the whole control.
            Icon.DuplicateParentStateEnabled = true;
            Label.DuplicateParentStateEnabled = true;

            AddView(Icon);
            AddView(Label);

            BorderDrawable.SetShape(ShapeType.Rectangle);
            // A transparent fill means only the stroke set in SetupColors is drawn.
            BorderDrawable.SetColor(Android.Graphics.Color.Transparent);

            _imageSrcBinding = new ImageSrcBinding(Icon);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ButtonControl, ButtonViewModel> set)
        {
            set.Bind(this).For("Click").To(vm => vm.Click);
            set.Bind(this).For(s => s.ShowBorder).To(vm => vm.ShowBorder);
            set.Bind(Label).To(vm => vm.Label);
            set.Bind().For(t => t.NormalColor).To(vm => vm.NormalColor);
            set.Bind().For(t => t.PressedColor).To(vm => vm.PressedColor);
            set.Bind().For(t => t.DisabledColor).To(vm => vm.DisabledColor);
            set.Bind().For(t => t.BorderColor).To(vm => vm.BorderColor);
            set.Bind().For(t => t.BorderWidth).To(vm => vm.BorderWidth);
            set.Bind().For(t => t.BorderCornerRadius).To(vm => vm.BorderCornerRadius);
            set.Bind().For(t => t.DisabledColor).To(vm => vm.DisabledColor);
            // The icon name from the view model flows into ImageSrc, whose setter runs SetupIcon.
            set.Bind().For(t => t.ImageSrc).To(vm => vm.Icon.IconName);
            set.Bind(Icon).For(v => v.BindTestIdentifier()).To(vm => vm.Icon.UITestID);
        }

        protected override void OnApplyCalled()
        {
            //control has been set to its given values
            SetupPaddingOnChildrenViews();
        }

        /// <summary>
        /// The branch chosen here must match the one in OnLayout, since each arrangement expects
        /// its own padding: text only gets padding on all sides, icon only gets horizontal padding,
        /// and a pair gets outer and inner padding. Toolbar view models choose the icon side
        /// through IconHorizontalAlignment, while others use TrailingIconPosition.
        /// </summary>
        public void SetupPaddingOnChildrenViews()
        {
            if (Icon.Drawable == null)
            {
                Label.SetPadding(_leftRightPadding, _topBottomPadding, _leftRightPadding, _topBottomPadding);
            }
            else
            if (String.IsNullOrWhiteSpace(Label.Text))
            {
                Icon.SetPadding(_leftRightPadding, 0, _leftRightPadding, 0);
            }
            else
            if (ViewModel is ToolbarButtonViewModel vm)
            {
                if (vm.IconHorizontalAlignment == Alignment.Trailing)
                    SetPairPadding(Label, Icon);
                else
                    SetPairPadding(Icon, Label);
            }
            else
            {
                if (ViewModel.TrailingIconPosition)
                {
                    SetPairPadding(Label, Icon);
                }
                else
                {
                    SetPairPadding(Icon, Label);
                }
            }
        }

        /// <summary>
        /// Outer edges get 15 dp and the inner edges 2 dp each, so the icon and text sit 4 dp
        /// apart.
        /// </summary>
        private void SetPairPadding(View leadingView, View trailingView)
        {
            leadingView.SetPadding(_leftRightPadding, 0, _iconLabelPadding, 0);
            trailingView.SetPadding(_iconLabelPadding, 0, _leftRightPadding, 0);
        }

        /// <summary>
        /// Children are measured first because the button's own width and, for wrap-content or
        /// unspecified heights, its own height come from their measured sizes.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int measuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            int measuredHeight = MeasureSpec.GetSize(heightMeasureSpec);

            // A height spec of 0 gives the children no vertical limit, so they measure at their
            // natural height.
            if (measuredHeight == 0)
            {
                Label.Measure(MeasureSpec.MakeMeasureSpec(measuredWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(measuredHeight, MeasureSpecMode.Unspecified));
                Icon.Measure(MeasureSpec.MakeMeasureSpec(measuredWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(measuredHeight, MeasureSpecMode.Unspecified));
            }
            else
            {
                Label.Measure(MeasureSpec.MakeMeasureSpec(measuredWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(measuredHeight, MeasureSpecMode.AtMost));
                Icon.Measure(MeasureSpec.MakeMeasureSpec(measuredWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(measuredHeight, MeasureSpecMode.AtMost));
            }

            // The spinner is measured at its natural size, although OnLayout later forces it to
            // the label's bounds.
            _spinner.Measure(MeasureSpec.MakeMeasureSpec(measuredWidth, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(measuredHeight, MeasureSpecMode.Unspecified));

            // Width is the sum of the children unless the parent fixes it: an icon at 54 px plus a
            // label at 80 px gives 134 px.
            int newWidth = Icon.MeasuredWidth + Label.MeasuredWidth;
            if (MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly)
            {
                newWidth = measuredWidth;
            }

            MeasureSpecMode modeHeight = MeasureSpec.GetMode(heightMeasureSpec);
            if (modeHeight == MeasureSpecMode.AtMost)
            {
                // A LayoutParameters height of zero or more is an explicit pixel size; MatchParent
                // and WrapContent are negative constants and keep the parent's limit.
                if (LayoutParameters != null && LayoutParameters.Height >= 0)
                    measuredHeight = LayoutParameters.Height;
            }
            else if (modeHeight == MeasureSpecMode.Unspecified)
            {
                // With no height limit, the height is the taller child plus its vertical padding:
                // for an icon at 24+0+0 and a label at 20+4+4, the height is 28.
                measuredHeight = Math.Max(Icon.MeasuredHeight + Icon.PaddingTop + Icon.PaddingBottom, Label.MeasuredHeight + Label.PaddingTop + Label.PaddingBottom);
            }

            // Under an AtMost spec, WrapContent replaces the parent's limit with the tallest
            // child, computed the same way as the unspecified case.
            if (modeHeight == MeasureSpecMode.AtMost && LayoutParameters != null && LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
            {
                measuredHeight = Math.Max(Icon.MeasuredHeight + Icon.PaddingTop + Icon.PaddingBottom, Label.MeasuredHeight + Label.PaddingTop + Label.PaddingBottom);
            }

            SetMeasuredDimension(newWidth, measuredHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The branches match SetupPaddingOnChildrenViews, so each arrangement gets the padding
            // it was given there.
            if (Icon.Drawable == null) // text only
            {
                Label.LayoutCenter(this);
            }
            else
            if (String.IsNullOrWhiteSpace(Label.Text)) //icon only
            {
                Icon.LayoutCenter(this);
            }
            else
            if (ViewModel is ToolbarButtonViewModel toolbarVm)
            {
                if (toolbarVm.IconHorizontalAlignment == Alignment.Trailing)
                    LayoutPair(Label, Icon);
                else
                    LayoutPair(Icon, Label);
            }
            else
            if (ViewModel.TrailingIconPosition) //icon and text
            {
                LayoutPair(Label, Icon);
            }
            else
            {
                LayoutPair(Icon, Label);
            }

            // Placing the spinner over the label's rectangle lets it stand in for the dimmed text.
            _spinner.Layout(Label.Left, Label.Top, Label.Right, Label.Bottom);
        }

        /// <summary>
        /// Both views are centred vertically with integer halves: with a height of 40 and a child
        /// of 21, the child spans 10 to 30.
        /// </summary>
        private void LayoutPair(View leadingView, View trailingView)
        {
            // height
            var leadingViewTop = (MeasuredHeight / 2) - (leadingView.MeasuredHeight / 2);
            var leadingViewBottom = (MeasuredHeight / 2) + (leadingView.MeasuredHeight / 2);
            var trailingViewTop = (MeasuredHeight / 2) - (trailingView.MeasuredHeight / 2);
            var trailingViewBottom = (MeasuredHeight / 2) + (trailingView.MeasuredHeight / 2);

            // icon, text
            trailingView.Layout(
                MeasuredWidth - trailingView.MeasuredWidth, trailingViewTop,
                MeasuredWidth, trailingViewBottom
            );
            // The leading view is placed after the trailing one because it reads
            // trailingView.Left, which only the preceding Layout call sets. This keeps the pair
            // flush against the right edge.
            leadingView.Layout(
                trailingView.Left - leadingView.MeasuredWidth, leadingViewTop,
                trailingView.Left, leadingViewBottom
            );
        }

        /// <summary>
        /// Called to show spinner
        /// </summary>
        /// <param name="labelAlpha"> alpha value of label</param>
        public void ShowSpinner(float labelAlpha = 0.2f)
        {
            // The spinner is shown and animated only when its drawable is an AnimationDrawable;
            // otherwise only the label is dimmed.
            if (_spinner.Drawable is AnimationDrawable spinnerAnimation)
            {
                _spinner.Visibility = ViewStates.Visible;
                spinnerAnimation.Start();
            }
            if (Label != null)
            {
                Label.Alpha = labelAlpha;
            }
        }

        /// <summary>
        /// Called to hide spinner
        /// </summary>
        public void HideSpinner()
        {
            if (_spinner.Drawable is AnimationDrawable spinnerAnimation)
            {
                _spinner.Visibility = ViewStates.Gone;
                spinnerAnimation.Stop();
            }
            if (Label != null)
            {
                // Alpha returns to 1 whatever value was passed to ShowSpinner.
                Label.Alpha = 1;
            }
        }

        /// <summary>
        /// Tinting needs a loaded drawable, so the image is set first. The three-state pressed tint
        /// applies only when all button colors are set and the icon's own normal color matches
        /// NormalColor. Otherwise the icon's own color is paired with DisabledColor.
        /// </summary>
        private void SetupIcon()
        {
            _imageSrcBinding.SetValue(_imageSrc);

            if (Icon.Drawable != null)
            {
                if (NormalColor != default && PressedColor != default && DisabledColor != default && ViewModel.Icon.NormalColor == NormalColor)
                {
                    ColorStateList colorStateList = ColorStateListFactory.CreatePressedEnabledList(NormalColor, PressedColor, DisabledColor);
                    Icon.TintImageDrawableWithStates(colorStateList);
                }
                else
                if (ViewModel.Icon.NormalColor != default)
                {
                    ColorStateList colorStateList = ColorStateListFactory.CreateEnabledList(ViewModel.Icon.NormalColor, DisabledColor);
                    Icon.TintImageDrawableWithStates(colorStateList);
                }
            }

            Icon.Enabled = false;
        }

        private void SetupColors()
        {
            // The corner radius is converted to pixels on every call, so a change of radius alone
            // also reshapes the drawable.
            BorderDrawable.SetCornerRadius(Context.GetPxValue(BorderCornerRadius));

            // BorderColor takes precedence and gives a single-color stroke. Otherwise the stroke
            // follows the three state colors. If neither is set, the stroke is left as it was.
            if (BorderColor != default)
            {
                BorderDrawable.SetStroke(Context.GetPxValue(BorderWidth), BorderColor.ToDroidColor());
            }
            else if (NormalColor != default && PressedColor != default && DisabledColor != default)
            {
                ColorStateList colorStateList = ColorStateListFactory.CreatePressedEnabledList(
                    NormalColor, PressedColor, DisabledColor
                );

                BorderDrawable.SetStroke(Context.GetPxValue(BorderWidth), colorStateList);
            }
        }

        public bool ShowBorder
        {
            get => _showBorder;
            // False clears the background entirely rather than leaving the transparent drawable.
            set => this.SetProperty(ref _showBorder, value, v => Background = _showBorder ? BorderDrawable : null);
        }

        public string ImageSrc
        {
            get => _imageSrc;
            set => this.SetProperty(ref _imageSrc, value, v => SetupIcon());
        }

        public GNColor NormalColor
        {
            get => _normalColor;
            // Each color and border setter rebuilds the stroke from all the current values, so
            // whichever binding update arrives last leaves the stroke built from the full set.
            set => this.SetProperty(ref _normalColor, value, v => SetupColors());
        }

        public GNColor PressedColor
        {
            get => _pressedColor;
            set => this.SetProperty(ref _pressedColor, value, v => SetupColors());
        }

        public GNColor DisabledColor
        {
            get => _disabledColor;
            set => this.SetProperty(ref _disabledColor, value, v => SetupColors());
        }

        public GNColor BorderColor
        {
            get => _borderColor;
            set => this.SetProperty(ref _borderColor, value, v => SetupColors());
        }

        public float BorderCornerRadius
        {
            get => _borderCornerRadius;
            set => this.SetProperty(ref _borderCornerRadius, value, v => SetupColors());
        }

        public float BorderWidth
        {
            get => _borderWidth;
            set => this.SetProperty(ref _borderWidth, value, v => SetupColors());
        }

        public Alignment HorizontalAlignment { get; set; }
        public LabelControl Label { get; private set; }
        public ImageControl Icon { get; private set; }
    }
}
