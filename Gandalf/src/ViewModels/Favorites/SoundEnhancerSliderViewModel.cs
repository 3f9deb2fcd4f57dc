/*
 * Shows a favorite's noise, speech and wind sound-enhancer settings as three step indicators. The
 * constructor loads the feature list and picks each feature by name with Single, which throws
 * unless exactly one entry matches. It then builds one indicator per feature and keeps the feature
 * entry next to it. ReflectFromFavorite must then run to place each indicator against the
 * favorite's program, and ContainsSoundEnhancerFeatures reports whether any indicator ended up
 * visible.
 */
using Gandalf.Classes;
using Gandalf.Favorites;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using System.Linq;

namespace Gandalf.ViewModels.Favorites
{
    public class SoundEnhancerSliderViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        private bool containsSoundEnhancerFeatures = false;
        public bool ContainsSoundEnhancerFeatures
        {
            get => containsSoundEnhancerFeatures;
            set => SetProperty(ref containsSoundEnhancerFeatures, value);
        }

	private StepIndicator noiseSlider;
	public StepIndicator NoiseSlider
	{
	    get => noiseSlider;
	    private set => SetProperty(ref noiseSlider, value);
	}
	private SEFeatureDAO noise;

	private StepIndicator speechSlider;
	public StepIndicator SpeechSlider
	{
	    get => speechSlider;
	    private set => SetProperty(ref speechSlider, value);
	}
	private SEFeatureDAO speech;

	private StepIndicator windSlider;
	public StepIndicator WindSlider
	{
	    get => windSlider;
	    private set => SetProperty(ref windSlider, value);
	}
	private SEFeatureDAO wind;

        public SoundEnhancerSliderViewModel(Model.IHearingModel hearingModel)
        {
            SEFeaturesDAO features = SEViewModel.LoadFeatures(hearingModel);
            this.noise = this.CreateFeatureIndicator(ref noiseSlider, features.Features.Single(e => e.FeatureName == "Pnr.Mode"));
            this.speech = this.CreateFeatureIndicator(ref speechSlider, features.Features.Single(e => e.FeatureName == "Speech.Focus"));
            this.wind = this.CreateFeatureIndicator(ref windSlider, features.Features.Single(e => e.FeatureName == "WindNoiseReduction"));
        }

	private SEFeatureDAO CreateFeatureIndicator(ref StepIndicator indicator, SEFeatureDAO dao)
	{
	    // Assigning through ref writes the backing field directly, so the private property setter
	    // and its change notification are bypassed during construction.
	    indicator = new StepIndicator();
	    indicator.Title.Text = new StringsIds(dao.FeatureNameKey);
	    // One step per value: a feature with three values gives steps indexed 0 to 2.
	    indicator.Steps = dao.Values.Count;
	    return dao;
	}

        internal void ReflectFromFavorite(Favorite favorite)
        {
	    // The program comes from the hearing model registered as an Mvx singleton, not from the
	    // one passed to the constructor. It is taken from the instrument with the best available
	    // state.
	    Model.IProgram baseProgram = MvvmCross.Platform.Mvx
		.GetSingleton<Model.IHearingModel>()
		.CurrentHearingSystem
		.GetHearingInstrumentWithBestAvailableState()
		.GetProgramForIndex((Model.ProgramIndex)favorite.ProgramIndex);

	    UpdateIndicatorWithFavorite(noiseSlider, noise, favorite.NoiseValue, baseProgram);
	    UpdateIndicatorWithFavorite(speechSlider, speech, favorite.SpeechValue, baseProgram);
	    UpdateIndicatorWithFavorite(windSlider, wind, favorite.WindValue, baseProgram);
	    this.ContainsSoundEnhancerFeatures = this.noiseSlider.Visible || this.speechSlider.Visible || this.windSlider.Visible;
        }

	private void UpdateIndicatorWithFavorite(
		StepIndicator indicator,
		SEFeatureDAO feature,
		string selectedValue,
		Model.IProgram baseProgram)
	{
	    // A program without a descriptor for the feature hides the indicator, whatever the
	    // favorite's value is.
	    if (baseProgram.GetFeatureDescriptorForFeatureWithName(feature.FeatureName) != null)
	    {
		string defaultValue = baseProgram.GetDefaultFeatureValueNameForFeatureWithName(feature.FeatureName);
		SEFeatureValueDAO selected = feature.Values.FirstOrDefault(e => e.ValueKeys.Contains(selectedValue));
		SEFeatureValueDAO defaultEntry = feature.Values.FirstOrDefault(e => e.ValueKeys.Contains(defaultValue));
		// The indicator is shown only when the favorite's value is non-null and matches an entry,
		// and the program default is non-null. Step indices are positions in feature.Values whose
		// ValueKeys contain those names.
		if (selectedValue != null && selected != null && defaultValue != null)
		{
		    // Example: with values [A, B, C], a favorite value found in C's keys and a default
		    // found in A's keys give SelectedStep 2 and DefaultStep 0. The value label then shows
		    // C's display name.
		    indicator.SelectedStep = feature.Values.IndexOf(selected);
		    indicator.DefaultStep = feature.Values.IndexOf(defaultEntry);
		    indicator.Visible = true;
		    indicator.ValueTitle.Text = new StringsIds(selected.DisplayNameKey);
		}
		else
		{
		    indicator.Visible = false;
		}
	    }
	    else
	    {
		indicator.Visible = false;
	    }
	}
    }
}
