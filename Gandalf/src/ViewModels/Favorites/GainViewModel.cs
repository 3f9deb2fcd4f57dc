/*
 * Builds a read-only gain summary for a saved favorite: three slider view models for bass, middle
 * and treble are filled from the favorite's stored gain info, and a parallel Gains list holds one
 * entry per band. The middle entry is added only if the system's reference instrument supports it.
 * The sliders are styled with light-theme colors after they are created. Labels read each slider's
 * 0–1 value and turn it into a whole-number dB string on every access.
 */
using System;
using System.Collections.ObjectModel;
using Gandalf.Classes;
using Gandalf.Favorites;
using Gandalf.Home;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using CyveZo.App.Tracking;
using Resources;

namespace Gandalf.ViewModels.Favorites
{
    /// <summary>
    /// Passes null as the first base constructor argument and sets up its own sliders from the
    /// favorite.
    /// </summary>
    public class GainViewModel: FineTuning.GainViewModel
    {
        public LabelViewModel TitleLabel { get; set; }
        /// <summary>
        /// This property and MidDbLabel and BassDbLabel are assigned only as a side effect of
        /// reading the matching ...SliderLevel getter, so each stays null until that getter has run
        /// once.
        /// </summary>
        public LabelViewModel TrebleDbLabel { get; set; }
        public LabelViewModel MidDbLabel { get; set; }

        public LabelViewModel BassDbLabel { get; set; }

        /// <summary>
        /// The setter goes through SetProperty, but Add calls on the collection skip it and rely on
        /// ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<GainInfoViewModel> Gains { get { return gains; } set { SetProperty(ref gains, value); } }

        /// <summary>
        /// Uses the same Divider color that ApplyColorsOnSlider gives the sliders' highlighted
        /// part.
        /// </summary>
        public GNColor CenterLineColor { get { return SharedThemeManager.LightTheme.Divider; } }
        /// <summary>
        /// Read once when the instance is created, so later reads of the three band labels keep
        /// this instance's font styles.
        /// </summary>
        private IFontStyles LightFontStyles = SharedThemeManager.LightTheme.FontStyles;
        public ObservableCollection<GainInfoViewModel> gains = new ObservableCollection<GainInfoViewModel>();
        /// <summary>
        /// Every read builds a new LabelViewModel, so two reads never return the same object.
        /// </summary>
        public LabelViewModel TrebleLabel {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("FavoriteDetailsSummaryGainLabelTreble"),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
            }
        }
        public LabelViewModel MiddleLabel {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("FavoriteDetailsSummaryGainLabelMiddle"),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
            }
        }
        public LabelViewModel BassLabel {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("FavoriteDetailsSummaryGainLabelBass"),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
            }
        }
        /// <summary>
        /// Each read formats the slider's current value and also replaces BassDbLabel with the new
        /// label, so reading this property changes state.
        /// </summary>
        public LabelViewModel BassSliderLevel {
            get
            {
                var returnValue = new LabelViewModel()
                {
                    Text = GetGainValueAsInt(BassSlider.Slider.Value),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
                BassDbLabel = returnValue;
                return returnValue;
            }
        }
        public LabelViewModel MidSliderLevel {
            get
            {
                var returnValue = new LabelViewModel()
                {
                    Text = GetGainValueAsInt(MiddleSlider.Slider.Value),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
                MidDbLabel = returnValue;
                return returnValue;
            }
        }
        public LabelViewModel TrebleSliderLevel {
            get
            {
                var returnValue = new LabelViewModel()
                {
                    Text = GetGainValueAsInt(TrebleSlider.Slider.Value),
                    FontStyle = LightFontStyles.SmartButtonActiveCenter
                };
                TrebleDbLabel = returnValue;
                return returnValue;
            }
        }
        /// <summary>
        /// TitleLabel is set before the sliders exist; the sliders are then created and filled, and
        /// only after that are they colored.
        /// </summary>
        public GainViewModel(Favorite favorite, Model.IHearingSystem system, ITracker tracker) : base(null, tracker)
        {
            TitleLabel = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsSummaryGainSectionHeader"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter
            };
            // Must run before the ApplyColorsOnSlider calls because it assigns new slider
            // instances, and the colors are set on whichever instances are current.
            UpdateGainInfo(favorite, system);
            ApplyColorsOnSlider(BassSlider);
            ApplyColorsOnSlider(MiddleSlider);
            ApplyColorsOnSlider(TrebleSlider);
        }

        void UpdateGainInfo(Favorite favorite, Model.IHearingSystem system)
        {

            BassSlider = new FineTuning.GainSliderViewModel(this);
            MiddleSlider = new FineTuning.GainSliderViewModel(this);
            TrebleSlider = new FineTuning.GainSliderViewModel(this);

            // The left ear's gain is used unless it is null, and the right ear's is used only
            // then; if both are null, the next line throws NullReferenceException.
            var favoriteGainInfo = favorite.GainInfoLeft ?? favorite.GainInfoRight;
            BassSlider.Slider.Value = favoriteGainInfo.GetBassViewValue();
            MiddleSlider.Slider.Value = favoriteGainInfo.GetMiddleViewValue();
            TrebleSlider.Slider.Value = favoriteGainInfo.GetTrebleViewValue();
            // Whether middle is supported comes from the hearing instrument with the best
            // available state, not from the favorite itself.
            BuildGains(favoriteGainInfo, system.GetHearingInstrumentWithBestAvailableState().GainInfo.MiddleSupported);
        }
        /// <summary>
        /// Appends to the existing Gains collection without clearing it, so a second call would add
        /// every band again.
        /// </summary>
        private void BuildGains(Model.GainInfo modelGainInfo, bool middleSupported)
        {

            {
                // Order is always bass, then middle if supported, then treble, giving two or three
                // entries.
                Gains.Add(new GainInfoViewModel(new StringsIds("FavoriteDetailsSummaryGainLabelBass"), modelGainInfo.GetBassViewValue()));
                if (middleSupported)
                    Gains.Add(new GainInfoViewModel(new StringsIds("FavoriteDetailsSummaryGainLabelMiddle"), modelGainInfo.GetMiddleViewValue()));
                Gains.Add(new GainInfoViewModel(new StringsIds("FavoriteDetailsSummaryGainLabelTreble"), modelGainInfo.GetTrebleViewValue()));
            }
        }

        /// <summary>
        /// Unwraps the gain slider wrapper and styles its inner SliderViewModel.
        /// </summary>
        private void ApplyColorsOnSlider(FineTuning.GainSliderViewModel sliderModel)
        {
            ApplyColorsOnSlider(sliderModel.Slider);
        }

        /// <summary>
        /// Every colored part except the highlight uses the light theme's Element color, the
        /// highlight uses Divider, and the shadow is set to GNColor.Empty.
        /// </summary>
        private void ApplyColorsOnSlider(SliderViewModel sliderModel)
        {
            sliderModel.BackgroundColor = SharedThemeManager.LightTheme.Element;
            sliderModel.BackgroundEndColor = SharedThemeManager.LightTheme.Element;
            sliderModel.HighlightedColor = SharedThemeManager.LightTheme.Divider;
            sliderModel.ThumbColor = SharedThemeManager.LightTheme.Element;
            sliderModel.DisabledColor = SharedThemeManager.LightTheme.Element;
            sliderModel.StrokeColor = SharedThemeManager.LightTheme.Element;
            sliderModel.ShadowColor = GNColor.Empty;
        }
        private StringsIds GetGainValueAsInt(float value)
        {
             // Maps the 0–1 slider value onto +6 to −6: 0.5 gives 6−6 = 0 dB, 0 gives 6 dB, and 1
             // gives −6 dB. Math.Round rounds halves to even, so 0.125 gives 12×0.125 = 1.5, which
             // rounds to 2, giving 4 dB.
             var val = 6-(int)Math.Round(12 * value);
            return new StringsIds(UITestIDs.GainValuedB, val.ToString() + " dB");
        }
    }
}
