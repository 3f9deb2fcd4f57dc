/*
 * Backs the bass, middle and treble gain sliders of fine tuning. The constructor creates three
 * GainSliderViewModel instances that point back to this object, lists them in bass, middle, treble
 * order and gives each a title. Assigning ModelGainInfo copies the model's values into the sliders
 * and shows or hides the middle slider by MiddleSupported. SliderChanged reports the change to the
 * tracker, writes the slider values back into the GainInfo and hands it to the owning
 * FineTuningViewModel.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using Model;
using Gandalf.Classes;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels.FineTuning
{
    public class GainViewModel : MvxViewModel
    {
        public FontStyle LevelFontStyle
        {
            get;
            set;
        } = SharedThemeManager.DarkTheme.FontStyles.CardTitle2ActiveCenter;


        /// <summary>
        /// The list the view shows; it has no setter, so the instance stays fixed and only its
        /// contents change, with the middle slider at index 1 when present.
        /// </summary>
        public ObservableCollection<GainSliderViewModel> BassMiddleTrebleSliders
        {
            get
            {
                return gainSliders;
            }
        }

        public GainSliderViewModel BassSlider
        {
            get
            {
                return bassSlider;
            }
            set
            {
                // Reference comparison, so only a different slider instance raises BassSlider.
                if (value != bassSlider)
                {
                    bassSlider = value;
                    RaisePropertyChanged(() => BassSlider);
                }
            }
        }

        public GainSliderViewModel MiddleSlider
        {
            get
            {
                return middleSlider;
            }
            set
            {
                if (value != middleSlider)
                {
                    middleSlider = value;
                    RaisePropertyChanged(() => MiddleSlider);
                }
            }
        }

        public GainSliderViewModel TrebleSlider
        {
            get
            {
                return trebleSlider;
            }
            set
            {
                if (value != trebleSlider)
                {
                    trebleSlider = value;
                    RaisePropertyChanged(() => TrebleSlider);
                }
            }
        }

        public bool SatifyInProgressVisible
        {
            get { return satifyInProgressVisible; }
            set { SetProperty(ref satifyInProgressVisible, value); }
        }

        public LabelViewModel SatisfyLabelModel { get; private set; }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // SetProperty returns true only on a real change; the flag then goes to the
                // sliders in BassMiddleTrebleSliders at this moment.
                if (SetProperty(ref enabled, value))
                {
                    foreach (GainSliderViewModel gainSliderViewModel in BassMiddleTrebleSliders)
                    {
                        gainSliderViewModel.Slider.Enabled = value;
                    }
                }
            }
        }

        public GainInfo ModelGainInfo
        {
            get
            {
                return modelGainInfo;
            }
            set
            {
                // Sliders are refreshed only when SetProperty reports a change, so assigning an
                // equal GainInfo again leaves them untouched.
                if (SetProperty(ref modelGainInfo, value))
                {
                    UpdateGainInfo();
                }
            }
        }


        /// <summary>
        /// All three slider values are set even when middle is unsupported. The Count checks make
        /// the list edit repeatable: with [Bass, Middle, Treble] and MiddleSupported false,
        /// RemoveAt(1) leaves [Bass, Treble]; a later true inserts Middle back at index 1, and
        /// repeated calls with the same flag change nothing.
        /// </summary>
        private void UpdateGainInfo()
        {
            BassSlider.Slider.Value = modelGainInfo.GetBassViewValue();
            MiddleSlider.Slider.Value = modelGainInfo.GetMiddleViewValue();
            TrebleSlider.Slider.Value = modelGainInfo.GetTrebleViewValue();

            if (modelGainInfo.MiddleSupported && gainSliders.Count == 2)
            {
                gainSliders.Insert(1, MiddleSlider);
            }

            if (!modelGainInfo.MiddleSupported && gainSliders.Count == 3)
            {
                gainSliders.RemoveAt(1);
            }
        }

        internal void SliderChanged()
        {
            var gi = modelGainInfo;

            // Sent before SetValuesFromUI so gi.Bass, gi.Middle and gi.Treble still hold the
            // values from before the move; old and new values are scaled by the same division by
            // 4.
            _tracker.SoundEnhancerEvent().GainChange(
                gi.Bass / 4,
                gi.ToInt(BassSlider.Slider.Value) / 4,
                gi.Middle / 4,
                gi.ToInt(MiddleSlider.Slider.Value) / 4,
                gi.Treble / 4,
                gi.ToInt(TrebleSlider.Slider.Value) / 4,
                (uint)owner.ProgramManager.GetCurrentSelectedProgramIndex(),
                owner.ProgramManager.GetCurrentSelectedEnvironmentID(),
                owner.ProgramManager.IsInFavorite,
                    "SmartPhone");

            // Slider values go into the GainInfo only after tracking, then owner.SetGainInfo
            // passes the result on.
            gi.SetValuesFromUI(BassSlider.Slider.Value, MiddleSlider.Slider.Value, TrebleSlider.Slider.Value);

            owner.SetGainInfo(gi);
        }

        private GainSliderViewModel bassSlider;
        private GainSliderViewModel middleSlider;
        private GainSliderViewModel trebleSlider;
        private bool satifyInProgressVisible;
        private GainInfo modelGainInfo;
        private ObservableCollection<GainSliderViewModel> gainSliders = new ObservableCollection<GainSliderViewModel>();
        private bool enabled = true;

        /// <summary>
        /// Back-reference used by SliderChanged for the program manager and for SetGainInfo.
        /// </summary>
        internal FineTuningViewModel owner;
        private readonly ITracker _tracker;

        #region Init

        public GainViewModel(FineTuningViewModel owner, ITracker tracker)
        {
            this.owner = owner;

            // Assigned through the setters, then added to the list in the order the view shows
            // them.
            BassSlider = new GainSliderViewModel(this);
            MiddleSlider = new GainSliderViewModel(this);
            TrebleSlider = new GainSliderViewModel(this);

            gainSliders.Add(BassSlider);
            gainSliders.Add(MiddleSlider);
            gainSliders.Add(TrebleSlider);

            SatisfyLabelModel = new LabelViewModel()
            {
                Text = new StringsIds("FineTuneInformationSatisfy"),
                FontStyle = SharedThemeManager.DarkTheme.FontStyles.CaptionCentered,
                NormalColor = SharedThemeManager.DarkTheme.ElementContrast
            };

            BassSlider.Title.Text = new StringsIds("FineTuneGainLabelBass");
            MiddleSlider.Title.Text = new StringsIds("FineTuneGainLabelMiddle");
            TrebleSlider.Title.Text = new StringsIds("FineTuneGainLabelTreble");

            // The constructor never uses the tracker; SliderChanged is its only reader.
            _tracker = tracker;
        }

        #endregion
    }
}
