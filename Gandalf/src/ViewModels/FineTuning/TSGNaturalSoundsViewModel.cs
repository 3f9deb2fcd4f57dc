/*
 * Shows a three-column grid of natural-sound buttons, one for each entry in the embedded
 * "Resources.tsgfeatures.json". A click runs SelectedButton, then records a tracking event with
 * the program index, the environment ID and the value. SelectedButton works inside
 * owner.Owner.DelayHearingUpdates. It marks the matching button, sets the noise view model's
 * animation and clears the amplitude buttons. It writes "Tsg.NaturalSound.Unified" to each
 * instrument whose selected program holds a different value. Enabled is pushed down to every
 * button.
 */
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using Model;
using MvvmCross.Platform;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Reflection;
using System.IO;
using Gandalf.ViewModels.FineTuning.DAO;
using System.Linq;
using System;
using Gandalf;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.App.Tracking;
using Gandalf.ViewModels.FineTuning;

namespace Gandalf.ViewModels.FineTuning
{
	public class TSGNaturalSoundsViewModel : MvxViewModel
	{
		/// <summary>
		/// Assigned last in the constructor. The click lambdas read it only when they are invoked,
		/// and it is set by then.
		/// </summary>
		readonly ITracker _tracker;
		/// <summary>
		/// Shared by all instances, so each value always maps to the same animation object.
		/// </summary>
		static readonly TSGNatureAnimation BeachSurfAnimation = new BeachSurfAnimation();
		static readonly TSGNatureAnimation BreakingWavesAnimation = new BreakingWavesAnimation();
		static readonly TSGNatureAnimation CalmingWavesAnimation = new CalmingWavesAnimation();
		static readonly TSGNatureAnimation OceanAnimation = new OceanAnimation();
		static readonly TSGNatureAnimation ShorelineAnimation = new ShorelineAnimation();
		static readonly TSGNatureAnimation WaterCreekAnimation = new WaterCreekAnimation();

		TSGViewModel owner;

		int columnCount;

		ObservableCollection<TSGButtonViewModel> buttons;
		public int ColumnCount
		{
			get
			{
				return columnCount;
			}

			set
			{
				SetProperty(ref columnCount, value);
			}
		}


		public ObservableCollection<TSGButtonViewModel> Buttons
		{
			get
			{
				return buttons;
			}
			set
			{
				SetProperty(ref buttons, value);
			}
		}

		bool enabled = true;

		public bool Enabled {
			get
			{
				return enabled;
			}
			set
			{
				// Forwards only on a real change. It relies on buttons, which the constructor
				// creates before any later set.
				if (SetProperty(ref enabled, value))
				{
					foreach (var tsgButton in buttons)
					{
						tsgButton.Enabled = value;
					}
				}
			}
		}

		public TSGNaturalSoundsViewModel(TSGViewModel owner, ITracker tracker)
		{
			this.owner = owner;
			this.ColumnCount = 3;

			Buttons = new ObservableCollection<TSGButtonViewModel> ();

			foreach (var feature in LoadFeatures())
			{
				// The title goes through the Title property, so TitleLine1 to TitleLine3 are not
				// filled here. Each button starts with the enabled field's value, which is true at
				// this point.
				Buttons.Add(CreateNaturalSoundButton(new Classes.StringsIds(feature.TitleKey), feature.Background, feature.Value, feature.IconName));
			}
			this._tracker = tracker;
		}

		/// <summary>
		/// Reads and deserializes the resource again on every call. Returns null when no entry has
		/// this value.
		/// </summary>
		public static TSGFeatureDAO FindFeatureForValue(string featureValue)
		{
			return LoadFeatures().FirstOrDefault(e => e.Value == featureValue);
		}

		public static List<TSGFeatureDAO> LoadFeatures()
		{
			var assembly = typeof(Resources.Strings).GetTypeInfo().Assembly;

            Stream stream = assembly.GetManifestResourceStream("Resources.tsgfeatures.json");
            if (stream != null)
            {
                return JsonConvert.DeserializeObject<List<TSGFeatureDAO>>(new StreamReader(stream).ReadToEnd());
            }
            else
            {
                throw new Exception($"Could not load Resources.tsgfeatures.json from the Assembly");
            }
		}


		/// <summary>
		/// Any other value gives null, including the "Off" sent by TSGNoiseViewModel's click. A
		/// null animation leaves the noise amplitude untouched.
		/// </summary>
		internal TSGNatureAnimation NatucyveZoFromValue(string value)
		{
			switch (value)
			{
				case "Brook":
					return WaterCreekAnimation;
				case "Ocean surf":
					return BeachSurfAnimation;
				case "Ocean waves":
					return OceanAnimation;
				case "Idyllic beach":
					return CalmingWavesAnimation;
				case "Beach waves on rock":
					return BreakingWavesAnimation;
				case "Ocean waves on shore":
					return ShorelineAnimation;
			}

			return null;
		}

		 /// <summary>
		 /// Does nothing while disabled. With writeToHi false, only the UI state changes.
		 /// </summary>
		 internal void SelectedButton(string value, bool writeToHi = true)
		{
			if (!Enabled) return;

			IHearingModel hearingModel = Mvx.GetSingleton<IHearingModel>();

			owner.Owner.DelayHearingUpdates(() =>
			{
				foreach (var button in Buttons)
				{
					button.Selected = (button.Value == value);
				}

			    owner.Noise.NatureAnimation = NatucyveZoFromValue(value);

			    foreach (var amplitudeButton in owner.Amplitude.Buttons)
			    {
			        amplitudeButton.Selected = false;
			    }

			    if (writeToHi)
				{
					foreach (var hearingInstrument in hearingModel.CurrentHearingSystem.HearingInstruments)
					{
						// Writes only where the program's current value differs, so instruments
						// already on the value are not written again.
						if (hearingInstrument.GetSelectedProgram().GetCurrentFeatureValueNameForFeatureWithName("Tsg.NaturalSound.Unified") != value)
						{
							hearingInstrument.GetSelectedProgram().SetCurrentFeatureValueForFeatureWithName(
								"Tsg.NaturalSound.Unified",
								value);
						}
					}
				}
			});
		}

		TSGButtonViewModel CreateNaturalSoundButton(Classes.StringsIds title, string dropimage, string unifiedValue, string iconName)
		{
			// Resolved once per button and captured by the click lambda. The tracking call runs
			// even when SelectedButton returned early because the view model was disabled.
			ProgramManager programManager = Mvx.GetSingleton<ProgramManager>();
			return new TSGButtonViewModel
			{
				Title = title,
				DisabledColor = SharedThemeManager.DarkTheme.DividerSubtle,
				NormalColor = SharedThemeManager.DarkTheme.Brand,
				Enabled = enabled,
				Selected = false,
				Value = unifiedValue,
				IconName = iconName,
				Click = new MvxCommand(() =>
					{
						this.SelectedButton(unifiedValue);
                        _tracker.TSGEvent().SetNatucyveZo((uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.GetCurrentSelectedEnvironmentID(), unifiedValue);
					})
			};
		}
	}
}
