/*
 * A vertical layout that stacks the label-and-slider controls taken from attached animation
 * controls. While any slider is being dragged, it fades out every label and every other slider
 * over 200 ms with a linear curve. When the drag ends, it fades them all back in. A flag ensures
 * that the repeated change events of one drag start the fade-out only once.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Views.SoundEnhancer;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    [Register("SESliderContainer")]
    public class SESliderContainer : LinearLayoutBase<SESliderContainer, SEViewModel>
    {
        /// <summary>
        /// Set by the first changing event of a drag and cleared when the value change completes.
        /// </summary>
        private bool hasInvoked = false;

        private LinearInterpolator interpolator = new LinearInterpolator();

        public SESliderContainer(Context context) : base(context)
        {
            this.Initialize();
        }

        public SESliderContainer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }

        public SESliderContainer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.Orientation = Orientation.Vertical;
            // Turning off clipping lets children draw outside their own bounds and this layout's
            // padding.
            this.SetClipChildren(false);
            this.SetClipToPadding(false);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<SESliderContainer, SEViewModel> set)
        {

        }

        /// <summary>
        /// Handles SliderValueChanging, which can fire many times in one drag. Only the first call
        /// in a drag does anything.
        /// </summary>
        private void TouchDownOnSlider(object sender, EventArgs e)
        {
            if (!this.hasInvoked)
            {
                this.hasInvoked = true;

                for (int i = 0; i < this.ChildCount; i++)
                {
                    var labelAndSlider = this.GetChildAt(i) as LabelAndSliderControl;
                    if (labelAndSlider != null)
                    {
                        labelAndSlider.Label.Animate().Alpha(0).SetInterpolator(this.interpolator).SetDuration(200).Start();

                        // The slider being dragged stays visible, while its own label still fades.
                        if (labelAndSlider.Slider != sender)
                        {
                            labelAndSlider.Slider.Animate().Alpha(0).SetInterpolator(this.interpolator).SetDuration(200).Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles SliderValueChanged, which ends the drag. It re-arms the flag and fades every
        /// label and slider back in.
        /// </summary>
        private void TouchUpOnSlider(object sender, EventArgs e)
        {
            this.hasInvoked = false;

            for (int i = 0; i < this.ChildCount; i++)
            {
                var labelAndSlider = this.GetChildAt(i) as LabelAndSliderControl;
                if (labelAndSlider != null)
                {
                    labelAndSlider.Label.Animate().Alpha(1).SetInterpolator(this.interpolator).SetDuration(200).Start();
                    labelAndSlider.Slider.Animate().Alpha(1).SetInterpolator(this.interpolator).SetDuration(200).Start();
                }
            }
        }

        /// <summary>
        /// Only a Slider that is a LabelAndSliderControl is wired up and added; anything else is
        /// ignored. Each call adds a new row with both handlers attached.
        /// </summary>
        public void AttachAnimationControl(ISEAnimationControl animationControl)
        {
            var label = animationControl.Slider as LabelAndSliderControl;

            if (label != null)
            {
                label.Slider.SliderValueChanging += TouchDownOnSlider;
                label.Slider.SliderValueChanged += TouchUpOnSlider;

                var layout = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                // Converts 10 dp into pixels for the row margins; for example, a density of 2
                // gives 20 px on each side.
                var p = (int)Android.Util.TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, this.Resources.DisplayMetrics);
                layout.SetMargins(p, p, p, p);
                this.AddView(label, layout);
            }
        }
    }
}
