/*
 * Restyles the fine-tuning slider for the favorites screen. The constructor runs after the base
 * one, recolors AdvFeatureSlider from the light theme, and creates the value and title labels,
 * which callers may later replace. SelectedStep adds a bindable step index.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Favorites
{
    public class AdvancedFeatureSliderViewModel : Gandalf.ViewModels.FineTuning.AdvancedFeatureSliderViewModel
    {
        private int selectedStep = 0;

        public AdvancedFeatureSliderViewModel() : base()
        {
            SetupSlider();
        }

        private void SetupSlider()
        {
            AdvFeatureSlider.ThumbColor = SharedThemeManager.LightTheme.Element;
            AdvFeatureSlider.BackgroundColor = SharedThemeManager.LightTheme.Divider;
            AdvFeatureSlider.HighlightedColor = SharedThemeManager.LightTheme.Element;
            AdvFeatureSlider.StrokeColor = SharedThemeManager.LightTheme.Element;
            AdvFeatureSlider.ShadowColor = GNColor.Empty;
            this.FeatureValue = new LabelViewModel() { FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter };
            this.TitleLabel = new LabelViewModel() { FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft };

        }
        public LabelViewModel TitleLabel { get; set; }
        public LabelViewModel FeatureValue { get; set; }

        /// <summary>
        /// Setting SelectedStep raises a change notification only when the index actually differs.
        /// Nothing in this class reads it back.
        /// </summary>
        public int SelectedStep
        {
            get => selectedStep;
            set => SetProperty(ref selectedStep, value);
        }
    }
}
