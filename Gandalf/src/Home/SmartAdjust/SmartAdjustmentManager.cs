/*
 * Chooses and applies preset hearing adjustments for the current hearing system, and lets each
 * instrument side undo them. Presets load once from an embedded JSON resource.
 * GetAdjustmentFromEnvironment filters them by environment, price point and program features, or
 * substitutes a fixed microphone pair while audio is mixed in. It caches each list per program
 * index in a dictionary picked by mix-in state and call status. ApplyAdjustmentToInstrument
 * snapshots a side's prior state on first use, then writes volumes, gain and features.
 * ApplyUndoAdjustmentToInstrument restores from that snapshot or resets the program, then drops
 * it. A hearing-system change empties every cache.
 */
using CyveZo.XPlatform.CommonDataFormatAPI;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Common;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System.Reflection;
using MvvmCross.Platform;
using Gandalf.Managers.CallManager;

namespace Gandalf.Home.SmartAdjust
{
    public class SmartAdjustmentManager : ISmartAdjustmentManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Manifest resource name, looked up in the assembly that holds Resources.Strings.
        /// </summary>
        private const string AdjustmentResourceName = "Resources.SmartAdjustments.json";
        Model.IHearingModel hearingModel;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// All presets from the JSON resource, loaded once in the constructor and only read
        /// afterwards.
        /// </summary>
        List<SmartAdjustmentDefinition> smartAdjustments;

        /// <summary>
        /// Caches keyed by program index. programs serves the plain Hearing state and any state
        /// other than iPhone or B2B. The other four split mixed-in audio by call status.
        /// </summary>
        Dictionary<int, SmartAdjustments> programs = new Dictionary<int, SmartAdjustments>();
        Dictionary<int, SmartAdjustments> mixInStateiPhone = new Dictionary<int, SmartAdjustments>();
        Dictionary<int, SmartAdjustments> mixInStateiPhoneCall = new Dictionary<int, SmartAdjustments>();
        Dictionary<int, SmartAdjustments> mixInStateBTB = new Dictionary<int, SmartAdjustments>();
        Dictionary<int, SmartAdjustments> mixInStateBTBCall = new Dictionary<int, SmartAdjustments>();

        public SmartAdjustmentManager()
        {
            // Reads the whole embedded JSON array into presets. If the resource is missing, the
            // stream is null and the StreamReader constructor throws.
            smartAdjustments = JsonConvert.DeserializeObject<List<SmartAdjustmentDefinition>>(
                new StreamReader(typeof(Resources.Strings).GetTypeInfo().Assembly.GetManifestResourceStream(AdjustmentResourceName)).ReadToEnd());

            // The hearing model singleton must already be registered when this manager is built.
            hearingModel = Mvx.GetSingleton<Model.IHearingModel>();

            // A new hearing system invalidates every cached list, since each was filtered against
            // the old instruments. Listeners are then told that SelectedState changed.
            hearingModel.CurrentHearingSystemChanged += (o, n) =>
            {
                ClearState();

                PropertyChanged?.Raise(this, "SelectedState");
            };
        }

        private void ClearState()
        {
            programs.Clear();
            mixInStateiPhone.Clear();
            mixInStateiPhoneCall.Clear();
            mixInStateBTB.Clear();
            mixInStateBTBCall.Clear();
        }

        /// <summary>
        /// Picks the cache from the best-state instrument: iPhone or B2B mix-in selects the call or
        /// non-call dictionary by the call manager's IsInCall. Every other state falls back to
        /// programs.
        /// </summary>
        private Dictionary<int, SmartAdjustments> GetSettingsForMixInStateAndIndex()
        {
            var instrument = hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState();
            var callManager = Mvx.GetSingleton<ICallManager>();

            switch (instrument.MixInState)
            {
                case Model.HIMixInState.iPhone:
                    return callManager.IsInCall ? mixInStateiPhoneCall : mixInStateiPhone;
                case Model.HIMixInState.B2B:
                    return callManager.IsInCall ? mixInStateBTBCall : mixInStateBTB;
            }

            return programs;
        }

        /// <summary>
        /// Decides whether a preset fits the current instrument and the program at the given index.
        /// </summary>
        private bool ValidAdjustment(int programIndex, SmartAdjustmentDefinition def)
        {
            // With no instruments nothing is valid, so the built list stays empty.
            if (hearingModel.CurrentHearingSystem.HearingInstruments.Count == 0) return false;
            var instrument = hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState();

            // The price point short form, as a string, must appear in PricePointSupport, so a
            // preset with an empty list is never offered.
            if (!def.PricePointSupport.Contains(instrument.Info.ProductInfo.PricePointShortForm.ToString()))
            {
                return false;
            }

            // Program features are looked up only when a preset names some. Every required-present
            // name must resolve to a descriptor and every required-absent name must not.
            if (def.RequiresFeaturesToBePresent.Count > 0 || def.RequiresFeaturesToBeAbsent.Count > 0)
            {
                var program = instrument.GetProgramForIndex((Model.ProgramIndex)programIndex);

                foreach (var s in def.RequiresFeaturesToBePresent)
                {
                    if (program.GetFeatureDescriptorForFeatureWithName(s) == null)
                    {
                        return false;
                    }
                }

                foreach (var s in def.RequiresFeaturesToBeAbsent)
                {
                    if (program.GetFeatureDescriptorForFeatureWithName(s) != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Returns the preset list for a program index and environment, reusing the cached one when
        /// it fits. Environment -1 accepts whatever list is cached.
        /// </summary>
        public SmartAdjustments GetAdjustmentFromEnvironment(int index, int environment = -1)
        {
            var system = hearingModel.CurrentHearingSystem;
            var settings = GetSettingsForMixInStateAndIndex();

            SmartAdjustments retVal;
            // A cached entry is reused only if it is non-empty and its first preset matches the
            // environment. Otherwise it is removed so the Add at the end does not throw on a
            // duplicate key.
            if (settings.TryGetValue(index, out retVal))
            {
                if (retVal != null && retVal.Adjustments.Count > 0)
                {
                    if (retVal.Adjustments[0].EnvironmentId == environment || environment == -1)
                    {
                        return retVal;
                    }
                }
                settings.Remove(index);
            }

            // Built for the requested environment, even when that is -1.
            retVal = new SmartAdjustments(environment);

            // Without mix-in, every JSON preset for this exact environment that passes
            // ValidAdjustment is kept, in file order. With environment -1, only presets whose
            // EnvironmentId is -1 match.
            if (system.GetHearingInstrumentWithBestAvailableState().MixInState == Model.HIMixInState.Hearing)
            {
                foreach (var def in smartAdjustments)
                {
                    if (def.EnvironmentId == environment)
                    {
                        if (ValidAdjustment(index, def))
                        {
                            retVal.Adjustments.Add(def);
                        }
                    }
                }
            }
            else if(Mvx.GetSingleton<ICallManager>().IsInCall)
            {
                // Mixed-in audio during a call gets two fixed presets instead of the JSON list, in
                // this order: one lowers the microphone by 12, the other raises it by 5.
                retVal.Adjustments.Add(new SmartAdjustmentDefinition() 
                {
                    EnvironmentId = environment,
                    MicrophoneVolume = -12f,
                    Key = "SmartButtonMixinCallFocus"
                });

                retVal.Adjustments.Add(new SmartAdjustmentDefinition() 
                {
                    EnvironmentId = environment,
                    MicrophoneVolume = +5f,
                    Key = "SmartButtonMixinHearAll"
                });
            }
            else
            {
                // The same pair for mixed-in audio outside a call, differing only in the first
                // key.
                retVal.Adjustments.Add(new SmartAdjustmentDefinition() 
                {
                    EnvironmentId = environment,
                    MicrophoneVolume = -12f,
                    Key = "SmartButtonMixinStreamingFocus"
                });

                retVal.Adjustments.Add(new SmartAdjustmentDefinition() 
                {
                    EnvironmentId = environment,
                    MicrophoneVolume = +5f,
                    Key = "SmartButtonMixinHearAll"
                });
            }

            // Empty lists are cached too, but the check above discards and rebuilds them on the
            // next call.
            settings.Add(index, retVal);
            return retVal;
        }

        /// <summary>
        /// Reverts one side of an adjustment. A disconnected instrument is skipped and keeps its
        /// snapshot.
        /// </summary>
        public void ApplyUndoAdjustmentToInstrument(Model.IHearingInstrument instrument, SmartAdjustments smartAdjustments, SmartAdjustmentDefinition adj)
        {
            if (instrument.State == Model.HearingInstrumentState.Connected)
            {
                // Each side has its own snapshot, taken by ApplyAdjustmentToInstrument.
                SmartAdjustmentUndo undo = instrument.Side == Model.HearingInstrumentSide.Left ? smartAdjustments.Left : smartAdjustments.Right;
                if (undo != null)
                {
                    var program = instrument.GetSelectedProgram();
                    bool volumesAreEqual = false;

                    // A default volume in the snapshot means the adjustment never changed that
                    // volume, so it is left alone. volumesAreEqual turns true once either volume
                    // is actually written.
                    if (undo.MicrophoneVolume != default(Model.Volume) && instrument.MicrophoneVolume != undo.MicrophoneVolume)
                    {
                        instrument.MicrophoneVolume = undo.MicrophoneVolume;
                        volumesAreEqual = true;
                    }

                    if (undo.DeviceVolume != default(Model.Volume) && instrument.DeviceVolume != undo.DeviceVolume)
                    {
                        instrument.DeviceVolume = undo.DeviceVolume;
                        volumesAreEqual = true;
                    }

                    // Gain and the three feature-value indices are restored whether or not they
                    // changed.
                    instrument.SetGainInfo(undo.Gain, false);

                    program.SetCurrentFeatureValueToFeatureValueWithIndex("Pnr.Mode", undo.PNR, false);
                    program.SetCurrentFeatureValueToFeatureValueWithIndex("WindNoiseReduction", undo.WNR, false);
                    program.SetCurrentFeatureValueToFeatureValueWithIndex("Speech.Focus", undo.SF, false);

                    // The melody is set only when neither volume was written.
                    if (!volumesAreEqual) {
                        instrument.Melody = Model.HearingInstrumentMelody.HeyCyveZo;
                    }
                }
                else
                {
                    // Without a snapshot, the selected program is reset to its fitted values
                    // instead.
                    bool resetDefaultMicrophoneVolumeToDefault = true;
                    //if adjustment included microphone volume
                    if (adj != null && !Single.IsNaN(adj.MicrophoneVolume))
                    {
                        Model.Volume defaultMicrophoneVolume = instrument.DefaultMicrophoneVolume;

                        // When the preset carried a microphone change and the current volume
                        // differs from the default, the volume is set back here and false is
                        // passed to the reset instead of true.
                        if (!defaultMicrophoneVolume.Equals(instrument.MicrophoneVolume))
                        {
                            instrument.MicrophoneVolume = instrument.DefaultMicrophoneVolume;
                            resetDefaultMicrophoneVolumeToDefault = false;
                        }
                    }

                    instrument.ResetSelectedProgramToFittedValues(resetDefaultMicrophoneVolumeToDefault);
                }

                // The snapshot is dropped after use, so the next adjustment on this side takes a
                // fresh one.
                if (instrument.Side == Model.HearingInstrumentSide.Left)
                {
                    smartAdjustments.Left = null;
                }
                else
                {
                    smartAdjustments.Right = null;
                }
            }
        }

        /// <summary>
        /// Applies one preset to a connected instrument's selected program. NaN numbers and empty
        /// strings in the preset leave that setting as it is.
        /// </summary>
        public void ApplyAdjustmentToInstrument(Model.IHearingInstrument instrument, SmartAdjustments smartAdjustments, SmartAdjustmentDefinition adj)
        {
            if (instrument.State == Model.HearingInstrumentState.Connected)
            {
                var program = instrument.GetSelectedProgram();

                var undo = instrument.Side == Model.HearingInstrumentSide.Left ? smartAdjustments.Left : smartAdjustments.Right;
                // The snapshot is taken only before the first adjustment on this side, so chained
                // adjustments still undo to the original state. Volumes are stored only when this
                // preset changes them.
                if (undo == null)
                {
                    undo = new SmartAdjustmentUndo();
                    if (!Single.IsNaN(adj.MicrophoneVolume)) undo.MicrophoneVolume = instrument.MicrophoneVolume;
                    if (!Single.IsNaN(adj.StreamerVolume)) undo.DeviceVolume = instrument.DeviceVolume;
                    undo.Gain = instrument.GainInfo;
                    undo.PNR = program.GetIndexOfCurrentFeatureValueForFeatureWithName("Pnr.Mode");
                    undo.WNR = program.GetIndexOfCurrentFeatureValueForFeatureWithName("WindNoiseReduction");
                    undo.SF = program.GetIndexOfCurrentFeatureValueForFeatureWithName("Speech.Focus");

                    if (instrument.Side == Model.HearingInstrumentSide.Left)
                    {
                        smartAdjustments.Left = undo;
                    }
                    else
                    {
                        smartAdjustments.Right = undo;
                    }
                }

                // volumesAreEqual turns true once a volume is written. The melody at the end is
                // set only if none was.
                bool volumesAreEqual = false;

                if (!Single.IsNaN(adj.MicrophoneVolume))
                {
                    // The offset is mapped onto the default volume: negatives scale it down toward
                    // 1, positives move it toward 255 by offset/6. With default 120, -12 gives 1,
                    // -6 gives 61, and +5 gives 135*5/6+120 = 232.5, truncated to 232.
                    float percent = adj.MicrophoneVolume / 6f;

                    int defaultMicrophoneVolume = instrument.DefaultMicrophoneVolume.CurrentVolume;

                    if (percent < 0)
                    {
                        defaultMicrophoneVolume = (int)(1 + ((defaultMicrophoneVolume * (12f + adj.MicrophoneVolume)) / 12f));
                    }
                    else
                    {
                        defaultMicrophoneVolume = (int)(((255 - defaultMicrophoneVolume) * percent) + defaultMicrophoneVolume);
                    }

                    var volume = new Model.Volume((byte)defaultMicrophoneVolume, false);
                    if (instrument.MicrophoneVolume != volume)
                    {
                        instrument.MicrophoneVolume = volume;
                        volumesAreEqual = true;
                    }
                }

                if (!Single.IsNaN(adj.StreamerVolume))
                {
                    // The streamer offset uses the same mapping against the default device volume.
                    float percent = adj.StreamerVolume / 6f;

                    int defaultDeviceVolume = instrument.DefaultDeviceVolume.CurrentVolume;

                    if (percent < 0)
                    {
                        defaultDeviceVolume = (int)(1 + ((defaultDeviceVolume * (12f + adj.StreamerVolume)) / 12f));
                    }
                    else
                    {
                        defaultDeviceVolume = (int)(((255 - defaultDeviceVolume) * percent) + defaultDeviceVolume);
                    }

                    var volume = new Model.Volume((byte)defaultDeviceVolume, false);
                    if (instrument.DeviceVolume != volume)
                    {
                        instrument.DeviceVolume = volume;
                        volumesAreEqual = true;
                    }
                }

                // Gain is read, edited and written back only when at least one band is set. Each
                // band stores four times the preset value, so Bass 1.5 becomes 6. Middle is
                // skipped where unsupported.
                if (!Single.IsNaN(adj.Bass) || !Single.IsNaN(adj.Middle) || !Single.IsNaN(adj.Treble))
                {
                    var gain = instrument.GainInfo;

                    if (!Single.IsNaN(adj.Bass))
                    {
                        gain.Bass = (int)(4f * adj.Bass);
                    }

                    if (!Single.IsNaN(adj.Middle))
                    {
                        if (gain.MiddleSupported)
                        {
                            gain.Middle = (int)(4f * adj.Middle);
                        }
                    }

                    if (!Single.IsNaN(adj.Treble))
                    {
                        gain.Treble = (int)(4f * adj.Treble);
                    }

                    instrument.SetGainInfo(gain, false);
                }

                // Features are set by value name, each only when the preset gives one.
                if (!String.IsNullOrEmpty(adj.NoiseReduction))
                {
                    program.SetCurrentFeatureValueForFeatureWithName("Pnr.Mode", adj.NoiseReduction, false);
                }

                if (!String.IsNullOrEmpty(adj.WindNoiseReduction))
                {
                    program.SetCurrentFeatureValueForFeatureWithName("WindNoiseReduction", adj.WindNoiseReduction, false);
                }

                if (!String.IsNullOrEmpty(adj.SpeechFocus))
                {
                    program.SetCurrentFeatureValueForFeatureWithName("Speech.Focus", adj.SpeechFocus, false);
                }

                if (!volumesAreEqual) {
                    instrument.Melody = Model.HearingInstrumentMelody.HeyCyveZo;
                }
            }
        }

        /// <summary>
        /// Only the programs cache is cleared here. The mix-in caches keep their entries until the
        /// hearing system changes.
        /// </summary>
        public void Disconnected() 
        {
            programs.Clear();
        }

        public void OnManagerSystemShutdown() { }

        public void OnManagerSystemReady() { }
    }

    /// <summary>
    /// Snapshot of one instrument side before its first adjustment. Volumes the preset did not
    /// touch stay at their default, which the undo treats as unchanged. The ints hold feature-value
    /// indices.
    /// </summary>
    public class SmartAdjustmentUndo
    {
        public Model.Volume MicrophoneVolume { get; set; }
        public Model.Volume DeviceVolume { get; set; }
        public Model.GainInfo Gain { get; set; }

        public int WNR { get; set; }
        public int PNR { get; set; }
        public int SF {get; set; }
    }

    /// <summary>
    /// One preset, read from JSON or built in code.
    /// </summary>
    public class SmartAdjustmentDefinition
    {
        public int EnvironmentId { get; set; }
        public string Key { get; set; }

        public string Id => Key;

        public string NoiseReduction { get; set; }
        public string SpeechFocus { get; set; } 
        public string WindNoiseReduction { get; set; }

        /// <summary>
        /// NaN marks a value the preset does not change, and JSON without the key keeps it NaN.
        /// </summary>
        public float MicrophoneVolume { get; set; } = Single.NaN;
        public float StreamerVolume { get; set; } = Single.NaN;
        public float Treble { get; set; } = Single.NaN;
        public float Middle { get; set; } = Single.NaN;
        public float Bass { get; set; } = Single.NaN;
        /// <summary>
        /// Lists start empty when the JSON omits them, so such a preset fails the price-point check
        /// and requires no features.
        /// </summary>
        public List<string> PricePointSupport { get; set; } = new List<string>();
        public List<string> RequiresFeaturesToBePresent { get; set; } = new List<string>();
        public List<string> RequiresFeaturesToBeAbsent { get; set; } = new List<string>();
        public int NudgeItem { get; set; }
    }
}
