/*
 * Describes one slider for an advanced feature: its visibility, step count, default value,
 * localized title and the inner SliderViewModel that does the sliding. Hidden, Steps, DefaultValue
 * and Title raise a change only when the new value differs, while AdvFeatureSlider raises on every
 * assignment.
 */
using Gandalf.Classes;
using Gandalf.Home;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.FineTuning
{
    public class AdvancedFeatureSliderViewModel : MvxViewModel
    {
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                if (hidden != value)
                {
                    hidden = value;
                    RaisePropertyChanged(() => Hidden);
                }
            }
        }

        public int Steps
        {
            get { return steps; }
            set
            {
                if (steps != value)
                {
                    steps = value;
                    RaisePropertyChanged(() => Steps);
                }
            }
        }

        public float DefaultValue
        {
            get { return defaultValue; }
            set
            {
                // float.Epsilon is the smallest positive float, so any nonzero difference counts
                // as a change: 0.5 to 0.5 raises nothing, 0.5 to 0.50001 raises DefaultValue.
                if (Math.Abs(defaultValue - value) >= float.Epsilon)
                {
                    defaultValue = value;
                    RaisePropertyChanged(() => DefaultValue);
                }
            }
        }

        public StringsIds Title
        {
            get { return title; }
            set
            {
                // Relies on StringsIds equality, so assigning an id equal to the current one
                // raises nothing.
                if (!value.Equals(title))
                {
                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        /// <summary>
        /// A plain auto-property, so changing it after a view has bound raises no notification.
        /// </summary>
        public FontStyle TitleFontStyle { get; set; } = SharedThemeManager.DarkTheme.FontStyles.BodyLeft;

        public SliderViewModel AdvFeatureSlider
        {
            get { return advFeatureSlider; }
            set
            {
                // No equality check here: assigning the same instance again still raises
                // AdvFeatureSlider.
                advFeatureSlider = value;
                RaisePropertyChanged(() => AdvFeatureSlider);
            }
        }

        #region Private Fields

        private bool hidden;
        private int steps;
        private float defaultValue;
        private StringsIds title;
        private SliderViewModel advFeatureSlider;
        #endregion

        public AdvancedFeatureSliderViewModel()
        {
            // Created up front so AdvFeatureSlider is never null right after construction.
            AdvFeatureSlider = new SliderViewModel();
        }
    }
}
