/*
 * Wraps one gain slider with a title and a value label. Dragging rewrites the label with a gain
 * step from 6 down to -6. Releasing snaps the thumb to one of 13 positions and then notifies the
 * owning GainViewModel.
 */
using Gandalf.Classes;
using Gandalf.Home;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.FineTuning
{
    public class GainSliderViewModel : MvxViewModel
    {
        /// <summary>
        /// DefaultValues starts empty, so this slider has no preset stops. Dragging and releasing
        /// are routed to SliderChanging and SliderChanged.
        /// </summary>
        public GainSliderViewModel(GainViewModel owner)
        {
            this.owner = owner;
			this.Slider = new SliderViewModel()
			{
                DefaultValues = new float[0],
				BackgroundColor = SharedThemeManager.DarkTheme.Brand,
                BackgroundEndColor = SharedThemeManager.DarkTheme.SliderTrack,
                HighlightedColor = SharedThemeManager.DarkTheme.SliderTrack,
                ThumbColor = SharedThemeManager.DarkTheme.Background3,
                DisabledColor = SharedThemeManager.DarkTheme.SliderTrack,
                SlideChanging = new MvxCommand<float>(this.SliderChanging),
                SlideChanged = new MvxCommand<float>(this.SliderChanged)
            };
            this.Title = new Gandalf.ViewModels.Common.LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyLeft
            };
            this.VolumeText = new Gandalf.ViewModels.Common.LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.CardTitle2ActiveCenter,
                Text = new StringsIds(UITestIDs.GainInitial, "0")
            };
        }

        public Gandalf.ViewModels.Common.LabelViewModel Title { get; private set; }

        public SliderViewModel Slider { get; private set; }

        private bool volumeTextVisible;
        public Gandalf.ViewModels.Common.LabelViewModel VolumeText { get; private set; }
        public bool VolumeTextVisible
        {
            get
            {
                return this.volumeTextVisible;
            }
            set
            {
                this.SetProperty(ref this.volumeTextVisible, value);
            }
        }
        private GainViewModel owner;

        /// <summary>
        /// Live label update while dragging; the thumb itself is not moved here.
        /// </summary>
        private void SliderChanging(float value)
        {
            this.VolumeText.Text = new StringsIds(UITestIDs.GainChanging, ConvertGainToString(value));
        }

        /// <summary>
        /// On release the thumb snaps to k/12 with k = floor(13·value): 0.5 gives 6/12 = 0.5, 0.9
        /// gives 11/12, and 0.95 gives 12/12 = 1. Values of 1 or more go straight to 1. The owner
        /// is notified only after the snap.
        /// </summary>
        private void SliderChanged(float value)
        {
            this.VolumeText.Text = new StringsIds(UITestIDs.GainChanged, ConvertGainToString(value));
            if (value < 1.0f)
            {
                this.Slider.ForceSetValue((float)(Math.Floor((13.0f * value))) / 12);
            }
            else
            {
                this.Slider.ForceSetValue(1.0f);
            }
            this.owner.SliderChanged();
        }

        /// <summary>
        /// Returns the step 6 - floor(13·value): 0 gives 6, 0.5 gives 0 and 0.95 gives -6, and 1 or
        /// more also gives -6. The label therefore runs from 6 to -6 in 13 steps that match the
        /// snapped positions.
        /// </summary>
        public static string ConvertGainToString(float value)
        {
            if (value < 1.0f)
            {
                return (- ((int)Math.Floor(13.0f * value) - 6)).ToString();
            }
            return (-6).ToString();
        }
    }
}
