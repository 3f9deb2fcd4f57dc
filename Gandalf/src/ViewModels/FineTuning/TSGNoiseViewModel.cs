/*
 * Holds the state of a two-ended frequency control, with highpass steps on the left and lowpass
 * steps on the right, plus an amplitude and a nature animation. There are two static step lists.
 * The constructor picks one by the best-state instrument's GainInfo.IsD1 and stores it in the
 * shared static TSGFrequencyValues. The last instance built therefore decides what Values and
 * FindFrequenceWithValue see for every instance. Choosing a side records a tracking event, updates
 * the bound value and writes the cutoff feature to each instrument's selected program. The click
 * selects the "Off" natural sound through the owner.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Model;
using System.Linq.Expressions;
using Gandalf;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.App.Tracking;

namespace Gandalf.ViewModels.FineTuning
{
	/// <summary>
	/// Value is the name written to instruments and matched by FindFrequenceWithValue. Position is
	/// filled in by the static constructor. Side says which end of the control may take the step.
	/// </summary>
	public class TSGFrequenceValue
	{
		public string ValueKey { get; set; }
		public string Value { get; set; }
        public float Position { get; set; }
		public TSGFrequenceSide Side { get; set; }
	}

	public class TSGNoiseViewModel : MvxViewModel
	{
		/// <summary>
		/// Mutable and shared. It starts as TSGFrequencyValuesP6 and is reassigned by each
		/// constructor.
		/// </summary>
		public static List<TSGFrequenceValue> TSGFrequencyValues;

		/// <summary>
		/// Eleven steps, so Position advances in tenths. For example, 500Hz is at 0.1, 2000Hz is at
		/// 0.5 and the right-side "Off" is at 1.0. "Off" appears twice, once as the first Left step
		/// and once as the last Right step.
		/// </summary>
		public static readonly List<TSGFrequenceValue> TSGFrequencyValuesP6 = new List<TSGFrequenceValue>
		{
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValueOff",
				Value = "Off",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue500Hz",
				Value = "500Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue750Hz",
				Value = "750Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue1000Hz",
				Value = "1000Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue1500Hz",
				Value = "1500Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue2000Hz",
				Value = "2000Hz",
				Side = TSGFrequenceSide.Both,
			},
            new TSGFrequenceValue
			{
                ValueKey = "FavoritesDetailsTsgLowpassValue3000Hz",
				Value = "3000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue4000Hz",
				Value = "4000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue5000Hz",
				Value = "5000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue6000Hz",
				Value = "6000Hz",
				Side = TSGFrequenceSide.Right,
			},
            new TSGFrequenceValue
            {
                ValueKey = "FavoritesDetailsTsgLowpassValueOff",
                Value = "Off",
                Side = TSGFrequenceSide.Right,
            },
        };


		/// <summary>
		/// Same as P6 with 8000Hz added, making twelve steps. Positions become i/11, so 2000Hz sits
		/// at 5/11, about 0.455.
		/// </summary>
		public static readonly List<TSGFrequenceValue> TSGFrequencyValuesD1 = new List<TSGFrequenceValue>
		{
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValueOff",
				Value = "Off",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue500Hz",
				Value = "500Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue750Hz",
				Value = "750Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue1000Hz",
				Value = "1000Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue1500Hz",
				Value = "1500Hz",
				Side = TSGFrequenceSide.Left,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgHighpassValue2000Hz",
				Value = "2000Hz",
				Side = TSGFrequenceSide.Both,
			},
            new TSGFrequenceValue
			{
                ValueKey = "FavoritesDetailsTsgLowpassValue3000Hz",
				Value = "3000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue4000Hz",
				Value = "4000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue5000Hz",
				Value = "5000Hz",
				Side = TSGFrequenceSide.Right,
			},
			new TSGFrequenceValue
			{
				ValueKey = "FavoritesDetailsTsgLowpassValue6000Hz",
				Value = "6000Hz",
				Side = TSGFrequenceSide.Right,
			},
            new TSGFrequenceValue
            {
                ValueKey = "FavoritesDetailsTsgLowpassValue8000Hz",
                Value = "8000Hz",
                Side = TSGFrequenceSide.Right,
            },
            new TSGFrequenceValue
            {
                ValueKey = "FavoritesDetailsTsgLowpassValueOff",
                Value = "Off",
                Side = TSGFrequenceSide.Right,
            },
        };


        /// <summary>
        /// Spreads each list evenly over 0 to 1 by index. This changes the shared entry objects
        /// once, before any instance exists.
        /// </summary>
        static TSGNoiseViewModel()
        {
			for (int i = 0; i < TSGFrequencyValuesP6.Count; i++)
			{
                TSGFrequencyValuesP6[i].Position = (float)i / (TSGFrequencyValuesP6.Count - 1);
			}
			for (int i = 0; i < TSGFrequencyValuesD1.Count; i++)
			{
                TSGFrequencyValuesD1[i].Position = (float)i / (TSGFrequencyValuesD1.Count - 1);
			}

			TSGFrequencyValues = TSGFrequencyValuesP6;
		}

		bool enabled;
		bool selected;
		float amplitude;
		MvvmCross.Core.ViewModels.IMvxCommand click;

		TSGFrequenceValue leftDefaultValue;
		TSGFrequenceValue rightDefaultValue;

		TSGFrequenceValue leftValue;
		TSGFrequenceValue rightValue;
		MvxCommand<TSGFrequenceValue> selectLeftFrequenceCommand;
		MvxCommand<TSGFrequenceValue> selectRightFrequenceCommand;
		TSGViewModel owner;
		TSGNatureAnimation natureAnimation;
		private readonly ITracker _tracker;

        public TSGNoiseViewModel(TSGViewModel owner, ITracker tracker)
        {
            this.owner = owner;
            // Selecting "Off" writes it to the instruments. NatucyveZoFromValue returns null for
            // it, so the animation is cleared and the amplitude is kept.
            this.click = new MvxCommand(() =>
			{
                owner.NaturalSounds.SelectedButton("Off", true);
			});

			if (owner.Owner.hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().GainInfo.IsD1)
			{
				TSGFrequencyValues = TSGFrequencyValuesD1;
			}
			else
			{
				TSGFrequencyValues = TSGFrequencyValuesP6;
			}

			// The left default is index 1 (500Hz), not the left "Off". The right default is the
			// final entry, the right-side "Off".
			LeftValue = LeftDefaultValue = TSGFrequencyValues[1];
			RightValue = RightDefaultValue = TSGFrequencyValues[TSGFrequencyValues.Count - 1];
			SelectLeftFrequenceCommand = new MvxCommand<TSGFrequenceValue>(SelectLeftFrequence);
			SelectRightFrequenceCommand = new MvxCommand<TSGFrequenceValue>(SelectRightFrequence);
			this._tracker = tracker;
		}

		/// <summary>
		/// Scans in list order, matching the side or Both. The side filter separates the two "Off"
		/// entries: Left finds the first and Right finds the last. "2000Hz" matches either side,
		/// while "3000Hz" with Left gives null.
		/// </summary>
		public static TSGFrequenceValue FindFrequenceWithValue(string value, TSGFrequenceSide side)
		{
			foreach (var v in TSGFrequencyValues)
			{
				if (v.Side == side || v.Side == TSGFrequenceSide.Both)
				{
					if (value == v.Value)
					{
						return v;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// An unknown value sets null into the bound property rather than keeping the old one.
		/// </summary>
		public void SetLeftValue(string value)
		{
			LeftValue = FindFrequenceWithValue(value, TSGFrequenceSide.Left);
		}

		public void SetDefaultLeftValue(string value)
		{
			LeftDefaultValue = FindFrequenceWithValue(value, TSGFrequenceSide.Left);
		}

		public void SetRightValue(string value)
		{
			RightValue = FindFrequenceWithValue(value, TSGFrequenceSide.Right);
		}

		public void SetDefaultRightValue(string value)
		{
			RightDefaultValue = FindFrequenceWithValue(value, TSGFrequenceSide.Right);
		}

		/// <summary>
		/// The left end writes "Tsg.HighpassCutoffFrequency" to every instrument. Tracking happens
		/// before the bound value changes. The command parameter must be non-null.
		/// </summary>
		void SelectLeftFrequence(TSGFrequenceValue value)
		{
			ProgramManager programManager = Mvx.GetSingleton<ProgramManager>();
            _tracker.TSGEvent().SetLowCutoffFrequency((uint)programManager.GetCurrentSelectedProgramIndex().Value,
                programManager.GetCurrentSelectedEnvironmentID(), value.Value, this.TrackSoundType(owner.VisibleControls));
			LeftValue = value;

			foreach (var hearingInstrument in Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem.HearingInstruments)
			{
				hearingInstrument.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName(
					"Tsg.HighpassCutoffFrequency",
					value.Value);
			}
		}

		/// <summary>
		/// The right end writes "Tsg.LowpassCutoffFrequency" to every instrument.
		/// </summary>
		void SelectRightFrequence(TSGFrequenceValue value)
		{
			ProgramManager programManager = Mvx.GetSingleton<ProgramManager>();
            _tracker.TSGEvent().SetHighCutoffFrequency((uint)programManager.GetCurrentSelectedProgramIndex().Value,
                programManager.GetCurrentSelectedEnvironmentID(), value.Value, this.TrackSoundType(owner.VisibleControls));
			RightValue = value;

			foreach (var hearingInstrument in Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem.HearingInstruments)
			{
				hearingInstrument.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName(
					"Tsg.LowpassCutoffFrequency",
					value.Value);
			}
		}

		public MvxCommand<TSGFrequenceValue> SelectLeftFrequenceCommand
		{
			get
			{
				return selectLeftFrequenceCommand;
			}
			set
			{
				SetProperty(ref selectLeftFrequenceCommand, value);
			}
		}

		public MvxCommand<TSGFrequenceValue> SelectRightFrequenceCommand
		{
			get
			{
				return selectRightFrequenceCommand;
			}
			set
			{
				SetProperty(ref selectRightFrequenceCommand, value);
			}
		}

		/// <summary>
		/// Returns whichever static list was current at read time.
		/// </summary>
		public List<TSGFrequenceValue> Values
		{
			get
			{
				return TSGFrequencyValues;
			}
		}

		public TSGFrequenceValue LeftDefaultValue
		{
			get
			{
				return leftDefaultValue;
			}
			set
			{
				SetProperty(ref leftDefaultValue, value);
			}
		}

		public TSGFrequenceValue RightDefaultValue
		{
			get
			{
				return rightDefaultValue;
			}
			set
			{
				SetProperty(ref rightDefaultValue, value);
			}
		}

		public TSGFrequenceValue LeftValue
		{
			get
			{
				return leftValue;
			}
			set
			{
				SetProperty(ref leftValue, value);
			}
		}

		public TSGFrequenceValue RightValue
		{
			get
			{
				return rightValue;
			}
			set
			{
				SetProperty(ref rightValue, value);
			}
		}

		public bool Enabled {
			get
			{
				return enabled;
			}

			set
			{
				SetProperty(ref enabled, value);
			}
		}

		public bool Selected {
			get
			{
				return selected;
			}

			set
			{
				// Amplitude's getter depends on selected, so bindings are told to re-read it.
				if (SetProperty(ref selected, value))
				{
					RaisePropertyChanged(() => Amplitude);
				}
			}
		}

		public float Amplitude {
			get
			{
				// The stored amplitude is kept while unselected. For example, 0.7 reads as 0 now
				// and as 0.7 again after Selected becomes true.
				if (!this.selected)
				{
					return 0;
				}
				return amplitude;
			}

			set 
			{
				SetProperty(ref amplitude, value);
			}
		}

		public TSGNatureAnimation NatureAnimation {
			get
			{
				return natureAnimation;
			}

			set
			{
				// A non-null animation resets the stored amplitude to zero before it is stored. A
				// null animation leaves the amplitude as it was.
				if (value != null)
				{
					this.Amplitude = 0f;
				}
				SetProperty(ref natureAnimation, value);
			}
		}

        public IMvxCommand Click {
			get
			{
				return click;
			}
            set { SetProperty(ref click, value); }
		}

		private string TrackSoundType(TSGControlVisible visibleControl)
		{
			string trackSoundType = "";
			// AmplitudeModulation is checked second, so it wins when both flags are set. When
			// neither flag is set, the result is an empty string.
			if (visibleControl.HasFlag(TSGControlVisible.NatucyveZos))
			{
				trackSoundType = "Nature Sounds";
			}
			if (visibleControl.HasFlag(TSGControlVisible.AmplitudeModulation))
			{
				trackSoundType = "Sound Variation";
			}
			return trackSoundType;
		}
	}
}
