/*
 * Maps a feature's list of named values onto a stepped slider and reports user choices back to
 * FineTuningViewModel. Each SEFeatureValueViewModel is one slider stop. Whenever the Values
 * collection changes, ApplyStatesToSlider spaces the stops evenly between 0 and 1, and then
 * UpdateDefaultValue and UpdateCurrentValue place the default marker and the thumb by finding the
 * entry whose FeatureValues contains the DefaultValue or SelectedValue string. Choosing a stop
 * through the Select command sends that entry's first feature value to the owner and logs a
 * tracking event for some features.
 */
using Gandalf.Classes;
using Gandalf.Favorites;
using Gandalf.Home;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Gandalf.ViewModels.FineTuning
{
    public class SEFeatureViewModel : MvxViewModel
    {
        private bool visible = true;
        private bool enabled = true;
        private String defaultValue;
        private String selectedValue;
        private String featureName = null;
        /// <summary>
        /// Stop order is the order of this collection: entry i here corresponds to
        /// Slider.DefaultValues[i].
        /// </summary>
        ObservableCollection<SEFeatureValueViewModel> values = new ObservableCollection<SEFeatureValueViewModel>();
        ObservableCollection<SEFeatureValueViewModel> notused = new ObservableCollection<SEFeatureValueViewModel>();
        private MvxCommand<int> select;
        private FineTuningViewModel owner;
        private readonly ITracker _tracker;

        public Gandalf.ViewModels.Common.LabelViewModel Title { get; private set; }

        public string DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
            set
            {
                // Only a real change re-marks the default entry and repositions the slider.
                if (this.SetProperty(ref this.defaultValue, value))
                {
                    UpdateDefaultValue();
                }
            }
        }

        public string SelectedValue
        {
            get
            {
                return this.selectedValue;
            }
            set
            {
                // On change the thumb moves to the matching stop. ValueSelected writes the field
                // directly and so bypasses this path.
                if (this.SetProperty(ref this.selectedValue, value))
                {
                    this.UpdateCurrentValue();
                }
            }
        }

        /// <summary>
        /// Marks the first entry whose FeatureValues contains defaultValue and clears the flag on
        /// all others; with no match the flags are left as they were. The slider default then takes
        /// that entry's position, or -1 when DefaultValues is missing or shorter than the
        /// collection. The current value is refreshed in every case.
        /// </summary>
        private void UpdateDefaultValue()
        {
            var defaultValueViewModel = this.values.FirstOrDefault(e => e.FeatureValues.Contains(this.defaultValue));
            if (defaultValueViewModel != null)
            {
                foreach (var value in this.values)
                {
                    // Sets DefaultValue on the matched entry only.
                    value.DefaultValue = (value == defaultValueViewModel);
                }
                var index = values.IndexOf(defaultValueViewModel);
                if (this.Slider.DefaultValues != null && index < this.Slider.DefaultValues.Length && index >= -1)
                {
                    this.Slider.DefaultValue = this.Slider.DefaultValues[index];
                }
                else
                {
                    this.Slider.DefaultValue = -1;
                }
            }
            this.UpdateCurrentValue();
        }

        /// <summary>
        /// Moves the thumb to the stop of the first entry that contains selectedValue. If there is
        /// no match, or the position array is missing or too short, the thumb stays where it was.
        /// </summary>
        private void UpdateCurrentValue()
        {
            var selectedValueViewModel = this.values.FirstOrDefault(e => e.FeatureValues.Contains(this.selectedValue));
            if (selectedValueViewModel != null)
            {
                int index = this.values.IndexOf(selectedValueViewModel);
                if (index >= 0 && this.Slider.DefaultValues != null && index < this.Slider.DefaultValues.Length)
                {
                    this.Slider.Value = this.Slider.DefaultValues[index];
                }
            }
        }

        /// <summary>
        /// Rebuilds every stop position from scratch on any change and ignores the event details.
        /// For n entries, entry i gets i/(n-1): with three entries the positions are 0, 0.5 and 1.
        /// With zero or one entry the array holds only zeros.
        /// </summary>
        private void ApplyStatesToSlider(object sender, NotifyCollectionChangedEventArgs e)
        {
            float index = 0;
            int indexEnabled = -1;
            float[] sliderValues = new float[this.Values.Count];
            if (this.Values.Count > 1)
            {
                foreach (var value in this.Values)
                {
                    // The last entry flagged DefaultValue sets the default marker.
                    // UpdateDefaultValue below may then replace it, using the DefaultValue string.
                    if (value.DefaultValue)
                    {
                        indexEnabled = (int)index;
                    }
                    // Because index is a float, this is float division. The post-increment uses
                    // the old value for both the slot and the numerator.
                    sliderValues[(int)index] = index++ / (sliderValues.Length - 1);
                }
            }
            this.Slider.DefaultValues = sliderValues;
            if (indexEnabled != -1)
            {
                this.Slider.DefaultValue = sliderValues[indexEnabled];
            }
            else
            {
                this.Slider.DefaultValue = -1;
            }

            UpdateDefaultValue();
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.SetProperty(ref this.visible, value);
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                // Forwarded to the slider only when the value actually changes.
                if (this.SetProperty(ref this.enabled, value))
                {
                    this.Slider.Enabled = value;
                }
            }
        }

        public string FeatureName
        {
            get
            {
                return this.featureName;
            }
            set
            {
                this.SetProperty(ref this.featureName, value);
            }
        }

        public ObservableCollection<SEFeatureValueViewModel> Values
        {
            get
            {
                return this.values;
            }
            set
            {
                // Moves the change handler from the old collection to the new one, so only the
                // current collection drives the slider. The new collection is then applied at once
                // through a synthetic Reset. Assigning null unhooks the old collection and leaves
                // the slider as it was.
                if (this.values != value)
                {
                    if (this.values != null)
                    {
                        this.values.CollectionChanged -= this.ApplyStatesToSlider;
                    }
                    this.values = value;
                    if (this.values != null)
                    {
                        this.values.CollectionChanged += this.ApplyStatesToSlider;
                        this.ApplyStatesToSlider(this.values, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    this.RaisePropertyChanged(() => this.Values);
                }
            }
        }

        public SliderViewModel Slider { get; private set; }

        public IMvxCommand Select
        {
            get
            {
                return this.select;
            }
        }

        public SEFeatureViewModel(FineTuningViewModel owner)
        {
            this.owner = owner;
            this.select = new MvxCommand<int>(this.ValueSelected);
            this.Title = new Gandalf.ViewModels.Common.LabelViewModel
            {
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.BodyRight
            };
            this.Slider = new SliderViewModel()
            {
                BackgroundColor = SharedThemeManager.Theme.SliderTrack,
                HighlightedColor = SharedThemeManager.Theme.Background3,
                DisabledColor = SharedThemeManager.Theme.SliderTrack,
                ThumbColor = SharedThemeManager.Theme.Background3
            };
            // The initial collection is hooked here, but the stop positions are not computed until
            // it first changes or Values is replaced.
            this.values.CollectionChanged += this.ApplyStatesToSlider;
            this._tracker = Mvx.Resolve<ITracker>();
        }

        /// <summary>
        /// Writes the backing field rather than SelectedValue, so no PropertyChanged is raised for
        /// it and the thumb is moved here instead. The owner receives the entry's first feature
        /// value. An index outside Values throws from the collection indexer before anything else
        /// runs.
        /// </summary>
        private void ValueSelected(int index)
        {
            this.selectedValue = this.Values[index].FeatureValues[0];
            this.owner.SetSEFeature(featureName, selectedValue);
            if (this.Slider.DefaultValues != null && index < this.Slider.DefaultValues.Length && index >= 0)
            {
                this.Slider.Value = this.Slider.DefaultValues[index];
            }

            // Pnr.Mode and WindNoiseReduction both log NoiseChanged, Speech.Focus logs
            // SpeechFocusChanged, and other features log nothing.
            if (this.featureName == "Pnr.Mode")
            {
                this._tracker.SoundEnhancerEvent().NoiseChanged(this.selectedValue, (uint)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), owner.ProgramManager.IsInFavorite, "SmartPhone");
            }
            else if (this.featureName == "Speech.Focus")
            {
                this._tracker.SoundEnhancerEvent().SpeechFocusChanged(this.selectedValue, (uint)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), owner.ProgramManager.IsInFavorite, "SmartPhone");
            }
            else if (this.featureName == "WindNoiseReduction")
            {
                this._tracker.SoundEnhancerEvent().NoiseChanged(this.selectedValue, (uint)owner.ProgramManager.GetCurrentSelectedProgramIndex().Value, owner.ProgramManager.GetCurrentSelectedEnvironmentID(), owner.ProgramManager.IsInFavorite, "SmartPhone");
            }
        }
    }

    /// <summary>
    /// One slider stop. FeatureValues lists every feature value that maps to this stop: the lookups
    /// accept any of them, while ValueSelected sends the first. DefaultValue is set by
    /// UpdateDefaultValue and read by ApplyStatesToSlider.
    /// </summary>
    public class SEFeatureValueViewModel : MvxViewModel
    {
        private bool enabled = true;
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            internal set
            {
                this.SetProperty(ref this.enabled, value);
            }
        }

        public StringsIds DisplayValue
        {
            get
            {
                return this.displayValue;
            }
            set
            {
                this.SetProperty(ref this.displayValue, value);
            }
        }
        private StringsIds displayValue;

        public string[] FeatureValues
        {
            get
            {
                return this.featureValues;
            }
            set
            {
                this.SetProperty(ref this.featureValues, value);
            }
        }
        private string[] featureValues;

        public bool DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
            set
            {
                this.SetProperty(ref this.defaultValue, value);
            }
        }

        private bool defaultValue;
    }
}
