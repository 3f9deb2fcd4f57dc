/*
 * Builds and caches the fine-tune view for a TSGViewModel, binding each sub-control's DataContext
 * to a view-model property through MvvmCross. The view is inflated and bound once, on the first
 * OnCreateView call. Later calls return the same view without rebinding. The noise control's top
 * margin follows SegmentedControlBottomPosition whenever SegementControlBottomPositionChanged
 * runs. The bound VisibleControls flags show or hide the amplitude, natural-sounds and volume
 * controls.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Home.Sliders;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.TSG;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Finetune
{
    public class TSGFragment : SEFragment
    {
        /// <summary>
        /// Starts with all three flags set, so the setter only changes visibility when the bound
        /// value differs from this set.
        /// </summary>
        private TSGControlVisible visibleControls = TSGControlVisible.AmplitudeModulation | TSGControlVisible.NaturalSounds | TSGControlVisible.VolumeSliderPair;
        private LabelControl pitchLabel;
        private LabelControl notAvailableLabel;
        private LabelControl naturalSoundsLabel;
        private TSGNaturalSounds naturalSounds;
        private TSGNoise noise;
        private LabelControl amplitudeModulationLabel;
        private TSGAmplitudeModulation amplitudeModulation;
        private VolumeSliderPairView volumes;
        /// <summary>
        /// Cached root view, so that later OnCreateView calls do not inflate the layout again or
        /// create duplicate bindings.
        /// </summary>
        private View createdView = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (createdView == null)
            {
                createdView = inflater.Inflate(Resource.Layout.FineTune_TSGLayout, container, false);
                notAvailableLabel = createdView.FindViewById<LabelControl>(Resource.Id.tsg_labelNotAvailable);
                pitchLabel = createdView.FindViewById<LabelControl>(Resource.Id.tsg_pitchLabel);
                // The pitch label is hidden from the start and is never shown again here, although
                // its DataContext is still bound to NoiseLabel.
                pitchLabel.Visibility = ViewStates.Gone;
                naturalSoundsLabel = createdView.FindViewById<LabelControl>(Resource.Id.tsg_naturalSoundsLabel);
                naturalSounds = createdView.FindViewById<TSGNaturalSounds>(Resource.Id.tsg_naturalSounds);
                noise = createdView.FindViewById<TSGNoise>(Resource.Id.tsg_noise);
                amplitudeModulationLabel = createdView.FindViewById<LabelControl>(Resource.Id.tsg_amplitudeLabel);
                amplitudeModulation = createdView.FindViewById<TSGAmplitudeModulation>(Resource.Id.tsg_amplitude);
                volumes = createdView.FindViewById<VolumeSliderPairView>(Resource.Id.tsg_volumeSliderPair);

                // Runs after the lookups so that noise exists and gets its initial margin.
                SegementControlBottomPositionChanged();

                var set = this.CreateBindingSet<TSGFragment, TSGViewModel>();
                set.Bind(naturalSoundsLabel).For(v => v.DataContext).To(m => m.SoundsLabel);
                set.Bind(naturalSounds).For(v => v.DataContext).To(m => m.NaturalSounds);
                set.Bind(amplitudeModulationLabel).For(v => v.DataContext).To(m => m.AmplitudeLabel);
                set.Bind(amplitudeModulation).For(v => v.DataContext).To(m => m.Amplitude);
                set.Bind(pitchLabel).For(v => v.DataContext).To(m => m.NoiseLabel);
                set.Bind(notAvailableLabel).For(v => v.DataContext).To(m => m.NotAvailable);
                set.Bind(notAvailableLabel).For("Visible").To(m => m.NotAvailableVisible);
                set.Bind(noise).For(v => v.DataContext).To(m => m.Noise);
                set.Bind(noise.SelectedFeatureLabel).For(v => v.DataContext).To(m => m.SelectedFeatureLabel);
                set.Bind(noise.SelectedFeatureValueLabel).For(v => v.DataContext).To(m => m.SelectedFeatureValueLabel);
                set.Bind(volumes).For(v => v.DataContext).To(m => m.TsgVolumeSliderPair);
                // Bind() with no target view binds the fragment itself, so view-model changes
                // reach the VisibleControls setter below.
                set.Bind().For(v => v.VisibleControls).To(m => m.VisibleControls);
                set.Apply();
            }
            return createdView;
        }

        internal override void SegementControlBottomPositionChanged()
        {
            // Returns early when noise is not yet found or its layout params carry no margins.
            var layoutParams = noise?.LayoutParameters as ViewGroup.MarginLayoutParams;
            if (layoutParams == null)
            {
                return;
            }
            // The cast truncates the position, for example 120.7 becomes 120.
            layoutParams.TopMargin = (int)SegmentedControlBottomPosition;
            createdView?.RequestLayout();
        }

        public TSGControlVisible VisibleControls
        {
            get
            {
                return visibleControls;
            }
            set
            {
                if (visibleControls != value)
                {
                    // Stored before calling FlagToState, because FlagToState reads this field. The
                    // views must already exist, which the binding order in OnCreateView ensures.
                    visibleControls = value;
                    amplitudeModulationLabel.Visibility = amplitudeModulation.Visibility = FlagToState(TSGControlVisible.AmplitudeModulation);
                    naturalSoundsLabel.Visibility = naturalSounds.Visibility = FlagToState(TSGControlVisible.NaturalSounds);
                    // For example, AmplitudeModulation | NaturalSounds shows the amplitude and
                    // sound controls with their labels and hides the volume pair.
                    volumes.Visibility = FlagToState(TSGControlVisible.VolumeSliderPair);
                }
            }
        }

        private ViewStates FlagToState(TSGControlVisible flag)
        {
            // Gone rather than Invisible, so hidden controls take up no layout space.
            return visibleControls.HasFlag(flag) ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
