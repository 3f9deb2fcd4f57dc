/*
 * Stacks a label above a full-width slider in a vertical layout and binds the label and slider to
 * the `Title` and `Slider` parts of an `SEFeatureViewModel`. It also binds its own visibility to
 * the model's `Visible` value. Every constructor runs `Initialization`, which builds and adds both
 * children. `OnPrepareControl` then adds the bindings to the set supplied by the base class.
 * `SetVisible` switches between visible and gone only when the requested state differs from the
 * last one it applied.
 */
using MvvmCross.Platform.Platform;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Shared.ViewControls.SliderControl;
using Gandalf.Home;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    [Register("LabelAndSliderControl")]
    public class LabelAndSliderControl : LinearLayoutBase<LabelAndSliderControl, SEFeatureViewModel>, IBaseSlider
    {
        LabelControl label;
        SliderControl.SliderControl control;

        public LabelAndSliderControl(Context context) : base(context)
        {
            Initialization();
        }

        public LabelAndSliderControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialization();
        }

        public LabelAndSliderControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialization();
        }

        private void Initialization()
        {
            // Turning off child and padding clipping lets the children draw past this layout's
            // bounds.
            SetClipChildren(false);
            SetClipToPadding(false);

            Orientation = Orientation.Vertical;

            label = new LabelControl(Context);
            control = new SliderControl.SliderControl(Context);

            var lpLabel = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            var lpSlider = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            // Converts 25 dp to pixels; for example, density 2 gives a 50 px left margin for the
            // label only.
            lpLabel.LeftMargin = (int)(Resources.DisplayMetrics.Density * 25);

            AddView(label, lpLabel);
            // The label is added first, so the vertical orientation places it above the slider.
            AddView(control, lpSlider);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<LabelAndSliderControl, SEFeatureViewModel> set)
        {
            set.Bind(label).For(v => v.DataContext).To(m => m.Title);
            set.Bind(control).For(v => v.DataContext).To(m => m.Slider);
            // The target is given by name rather than by a lambda, so MvvmCross resolves it at run
            // time.
            set.Bind().For("Visible").To(m=>m.Visible); 
        }

        public SliderControl.SliderControl Slider { get { return control; } }

        public LabelControl Label { get { return label; } }

        bool currentVisible = true;
        /// <summary>
        /// Changes Visibility only on a real change. It starts true, matching a new view's
        /// default visibility.
        /// </summary>
        internal void SetVisible(bool visible)
        {
            if (currentVisible != visible)
            {
                currentVisible = visible;
                if (visible)
                {
                    Visibility = Android.Views.ViewStates.Visible;
                    return;
                }

                // `Gone`, not `Invisible`, so the hidden control takes no space in its parent
                // layout.
                Visibility = Android.Views.ViewStates.Gone;
            }
        }
    }
}
