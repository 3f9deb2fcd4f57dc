/*
 * Translates between the live hearing-system state and key/value messages exchanged with a
 * wearable through the device protocol. For outgoing data, BuildCompleteModelMessage takes a
 * snapshot of every model key, and the partial builders emit one key or one entry at a path such
 * as programs/position/key; both use the same private getters, so full and partial messages agree.
 * For incoming data, UpdateModelFromMessage walks the keys of a received message, writes each
 * value to the instruments, and reports each change to the watch tracker. It recurses through
 * UpdateFromArrayMessage for the nested program and favorite arrays. Program positions on both
 * paths come from one enumeration: non-favorite definitions matched against the programs of the
 * instrument in the best available state. This keeps the numbering sent out equal to the one
 * resolved on the way back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gandalf;
using Gandalf.Classes;
using Gandalf.Favorites;
using Gandalf.Home;
using Gandalf.Home.SmartAdjust;
using Gandalf.Managers.CallManager;
using Resources;
using Gandalf.Utils;
using Microsoft.CSharp.RuntimeBinder;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using CyveZo.App.CrashReporter;
using Model;
using Persistence;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf;
using DeviceCategory = Model.ProgramCategory;
using Platform = Model.ProductInformationPlatform;
using static System.Convert;


namespace Gandalf.Wearables
{
    /// <summary>
    /// Holds no model data of its own. Each call reads current values from the hearing system and
    /// from the program, favorite and smart-adjustment managers, so a message reflects the moment
    /// it is built.
    /// </summary>
    public class ModelMapper
    {
        /// <summary>
        /// Service references set once in the constructor and shared by all builders and the
        /// updater; none is reassigned after construction.
        /// </summary>
        IDeviceManager deviceManager;
        IDeviceProtocol deviceProtocol;
        IHearingSystem hearingSystem;
        IPersistenceManager persistenceManager;
        ISmartAdjustmentManager smartManager;
        ProgramManager programManager;
        FavoriteManager favoriteManager;

        private readonly ITracker _tracker;
        private readonly IWatchTracker _watchTracker;

        /// <summary>
        /// Sentinel meaning no smart adjustment is selected. It is the preset passed by ref to
        /// SmartAdjustmentsForProgramIndex, and it is the value a wearable sends to switch the
        /// current selection off.
        /// </summary>
        const int smartAdjustmentDisabled = -1;

        /// <summary>
        /// Only the hearing system comes from the caller; every other dependency is a process-wide
        /// service looked up here.
        /// </summary>
        public ModelMapper(IHearingSystem hi)
        {
            hearingSystem = hi;

            // Each Common.Singleton lookup returns a task that is blocked on with
            // GetAwaiter().GetResult(), so construction waits on the calling thread until the
            // service is available.
            deviceManager = global::Common.Singleton.Get<IDeviceManager>().GetAwaiter().GetResult();
            deviceProtocol = global::Common.Singleton.Get<IDeviceProtocol>().GetAwaiter().GetResult();
            persistenceManager = global::Common.Singleton.Get<IPersistenceManager>().GetAwaiter().GetResult();
            smartManager = Mvx.GetSingleton<ISmartAdjustmentManager>();
            programManager = Mvx.GetSingleton<ProgramManager>();
            favoriteManager = Mvx.GetSingleton<FavoriteManager>();

            // The watch tracker receives an event for each change applied by
            // UpdateModelFromMessage.
            _tracker = Mvx.Resolve<ITracker>();
            _watchTracker = Mvx.Resolve<IWatchTracker>();
        }

        // Metodes bearing on the model and sending messages
        bool GetInErrorStatus()
        {
            // True when nothing is paired, or when instruments are paired but none is connecting
            // or connected. Example: one paired instrument that is connecting gives false; one
            // paired but idle instrument gives true.
            return !hearingSystem.AnyPairedHearingInstruments() || (!hearingSystem.AnyConnectingHearingInstruments() && !hearingSystem.AnyConnectedHearingInstruments());
        }

        bool GetWatchSettingsValue(string key)
        {
            bool? storedValue = persistenceManager.GetUserSettingAsBoolNullable(key);

            // A preference that was never stored comes back null and is reported as false, so an
            // unset preference is sent to the wearable as off.
            return storedValue != null && (bool)storedValue;
        }

        bool GetBatteryLowStatus()
        {
            var batteryLow = false;

            foreach (var hi in hearingSystem.GetConnectedHearingInstruments())
            {
                var batteryLevel = hi.BatteryLevel;

                // Any connected instrument below 5 raises the flag, and -1 is excluded from the
                // test. Example: levels 3 and -1 give true; levels 7 and -1 give false. With no
                // connected instruments the result stays false.
                if (batteryLevel < 5 && batteryLevel != -1)
                {
                    batteryLow = true;
                }
            }

            return batteryLow;
        }

        bool GetDemoMode()
        {
            return DemoModeHelper.IsInDemoMode;
        }

        int GetMixInStateLeft()
        {
            // The mix-in state enum is sent as its underlying integer.
            return (int)hearingSystem.HILeft.MixInState;
        }

        int GetMixInStateRight()
        {
            return (int)hearingSystem.HIRight.MixInState;
        }

        bool GetInCallState()
        {
            // Looked up on every call rather than kept in a field; a missing call manager is
            // reported as not in a call.
            ICallManager callManager = Mvx.GetSingleton<ICallManager>();
            return callManager != null && callManager.IsInCall;
        }

        bool IsMicrophoneVolumeMuted()
        {
            var muted = false;
            var hi = hearingSystem.GetConnectedHearingInstruments();
            int count = 0;

            foreach (HearingInstrument instrument in hi)
            {
                if (instrument.MicrophoneVolume.Muted)
                {
                    count++;
                }
            }

            // Reports muted only when every connected instrument is muted; one unmuted side gives
            // false. With no connected instruments both counts are 0, so the result is true.
            if (hi.Count == count)
            {
                muted = true;
            }

            return muted;
        }

        bool IsStreamerVolumeMuted()
        {
            var muted = false;
            var hi = hearingSystem.GetConnectedHearingInstruments();
            int count = 0;
            int totalDevices = 0;

            foreach (HearingInstrument instrument in hi)
            {
                // Only instruments with a connected streaming device take part, so an instrument
                // without one neither blocks nor adds to the muted result.
                if (instrument.HasDevice && instrument.IsDeviceConnected)
                {
                    totalDevices++;
                    if (instrument.DeviceVolume.Muted)
                    {
                        count++;
                    }
                }
            }

            // Zero qualifying devices also yields true, because 0 equals 0.
            if (totalDevices == count)
            {
                muted = true;
            }

            return muted;
        }

        /// <summary>
        /// Derives one microphone volume for both ears. Auto programs take priority: if any
        /// connected side runs one, only auto sides are considered. Otherwise, two connected sides
        /// with the same mute state give the lower volume, and the remaining cases pick a single
        /// side. Every branch replaces the starting value 1.
        /// </summary>
        byte GetMicrophoneVolume()
        {
            byte microphoneVolume = 1;

            var instrumentLeft = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Left);
            var instrumentRight = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Right);

            var connectedLeft = instrumentLeft.State == HearingInstrumentState.ConnectedAndAttributesRead;
            var connectedRight = instrumentRight.State == HearingInstrumentState.ConnectedAndAttributesRead;

            var microphoneVolumeLeft = instrumentLeft.MicrophoneVolume;
            var microphoneVolumeRight = instrumentRight.MicrophoneVolume;

            var programLeft = instrumentLeft.GetSelectedProgram();
            var programRight = instrumentRight.GetSelectedProgram();

            if ((connectedLeft && programLeft.IsAutoProgram) || (connectedRight && programRight.IsAutoProgram))
            {
                if (connectedLeft && connectedRight && programLeft.IsAutoProgram && programRight.IsAutoProgram)
                {
                    // With matching mute flags the quieter side wins; with differing flags the
                    // unmuted side is taken. Example: left 120 unmuted and right 80 muted gives
                    // 120.
                    if (microphoneVolumeLeft.Muted == microphoneVolumeRight.Muted)
                    {
                        microphoneVolume = GetLowestVolume(microphoneVolumeLeft.CurrentVolume, microphoneVolumeRight.CurrentVolume);
                    }
                    else
                    {
                        if (microphoneVolumeLeft.Muted)
                        {
                            microphoneVolume = microphoneVolumeRight.CurrentVolume;
                        }
                        else
                        {
                            microphoneVolume = microphoneVolumeLeft.CurrentVolume;
                        }
                    }
                }
                else if (connectedLeft && programLeft.IsAutoProgram)
                {
                    microphoneVolume = microphoneVolumeLeft.CurrentVolume;
                }
                else
                {
                    microphoneVolume = microphoneVolumeRight.CurrentVolume;
                }
            }
            else if (connectedLeft && connectedRight && microphoneVolumeLeft.Muted == microphoneVolumeRight.Muted)
            {
                microphoneVolume = GetLowestVolume(microphoneVolumeLeft.CurrentVolume, microphoneVolumeRight.CurrentVolume);
            }
            else if (connectedLeft && microphoneVolumeRight.Muted || !connectedRight)
            {
                microphoneVolume = microphoneVolumeLeft.CurrentVolume;
            }
            else
            {
                // Reached when the right side is connected and either the left is disconnected, or
                // the left alone is muted.
                microphoneVolume = microphoneVolumeRight.CurrentVolume;
            }

            return microphoneVolume;
        }

        byte GetStreamerVolume()
        {
            byte streamerVolume = 1;

            var instrumentLeft = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Left);
            var instrumentRight = hearingSystem.GetHearingInstrumentForSide(HearingInstrumentSide.Right);

            var connectedLeft = instrumentLeft.State == HearingInstrumentState.ConnectedAndAttributesRead;
            var connectedRight = instrumentRight.State == HearingInstrumentState.ConnectedAndAttributesRead;

            var microphoneVolumeLeft = instrumentLeft.MicrophoneVolume;
            var microphoneVolumeRight = instrumentRight.MicrophoneVolume;

            var programLeft = instrumentLeft.GetSelectedProgram();
            var programRight = instrumentRight.GetSelectedProgram();

            // A side supports the streamer when it is connected and its selected program is an
            // available streaming program.
            bool supportsStreamerLeft = connectedLeft && programLeft.IsStreamingProgram && programLeft.IsAvailable;
            bool supportsStreamerRight = connectedRight && programRight.IsStreamingProgram && programRight.IsAvailable;
            // A side counts as automatic when it is connected and either runs an auto program in
            // the wireless-auto slot, or has a program category of Unknown or Automatic.
            bool inAutoLeft = connectedLeft && ((programLeft.IsAutoProgram && instrumentLeft.SelectedProgramIndex == ProgramIndex.WirelessAuto) || programLeft.Category == DeviceCategory.Unknown || programLeft.Category == DeviceCategory.Automatic);
            bool inAutoRight = connectedRight && ((programRight.IsAutoProgram && instrumentRight.SelectedProgramIndex == ProgramIndex.WirelessAuto) || programRight.Category == DeviceCategory.Unknown || programRight.Category == DeviceCategory.Automatic);

            // Automatic sides take priority over streaming ones, with the same rules as
            // GetMicrophoneVolume applied to device volume. Both automatic with equal mute flags
            // gives the lower volume; otherwise the unmuted side is used.
            if (inAutoLeft || inAutoRight)
            {
                if (inAutoLeft && inAutoRight)
                {
                    if (instrumentLeft.DeviceVolume.Muted == instrumentRight.DeviceVolume.Muted)
                    {
                        streamerVolume = GetLowestVolume(instrumentLeft.DeviceVolume.CurrentVolume, instrumentRight.DeviceVolume.CurrentVolume);
                    }
                    else if (instrumentLeft.DeviceVolume.Muted)
                    {
                        streamerVolume = instrumentRight.DeviceVolume.CurrentVolume;
                    }
                    else
                    {
                        streamerVolume = instrumentLeft.DeviceVolume.CurrentVolume;
                    }
                }
                else if (inAutoLeft)
                {
                    streamerVolume = instrumentLeft.DeviceVolume.CurrentVolume;
                }
                else
                {
                    streamerVolume = instrumentRight.DeviceVolume.CurrentVolume;
                }
            }
            else if (supportsStreamerLeft && supportsStreamerRight && instrumentLeft.DeviceVolume.Muted == instrumentRight.DeviceVolume.Muted)
            {
                streamerVolume = GetLowestVolume(instrumentLeft.DeviceVolume.CurrentVolume, instrumentRight.DeviceVolume.CurrentVolume);
            }
            else if (supportsStreamerLeft && instrumentRight.DeviceVolume.Muted || !supportsStreamerRight)
            {
                streamerVolume = instrumentLeft.DeviceVolume.CurrentVolume;
            }
            else
            {
                // Reached when the right side streams and either the left does not stream, or the
                // left alone is muted.
                streamerVolume = instrumentRight.DeviceVolume.CurrentVolume;
            }

            return streamerVolume;
        }

        /// <summary>
        /// Returns the smaller of two volumes. Starting from 0xFF means two values of 255 return
        /// 255. Example: 120 and 80 give 80.
        /// </summary>
        byte GetLowestVolume(byte leftVolume, byte rightVolume)
        {
            byte lowestVolume = 0xFF;

            if (leftVolume < lowestVolume)
            {
                lowestVolume = leftVolume;
            }

            if (rightVolume < lowestVolume)
            {
                lowestVolume = rightVolume;
            }

            return lowestVolume;
        }

        /// <summary>
        /// Minimum device volume over connected instruments that have a connected device; returns
        /// 0xFF when none qualifies.
        /// </summary>
        byte GetLowestStreamerVolume()
        {
            byte lowestVolume = 0xFF;
            var hi = hearingSystem.GetConnectedHearingInstruments();

            foreach (HearingInstrument instrument in hi)
            {
                if (instrument.HasDevice && instrument.IsDeviceConnected)
                {
                    byte volume = instrument.DeviceVolume.CurrentVolume;

                    if (volume < lowestVolume)
                    {
                        lowestVolume = volume;
                    }
                }
            }

            return lowestVolume;
        }

        /// <summary>
        /// Builds the programs array as a dictionary keyed "0", "1", and so on, in definition
        /// order. Favorites are skipped. Each remaining definition adds one entry per program of
        /// the best-available instrument whose index matches. A definition with no matching program
        /// is left out, and the numbering closes the gap. ProgramDefinitionsByPosition must keep
        /// this exact order so that incoming positions resolve to the same definition.
        /// </summary>
        Dictionary<string, object> GetPrograms()
        {
            ObservableCollection<ProgramInformation> programs = this.programManager.AvailableProgramDefinitions;
            Dictionary<string, object> programsDic = new Dictionary<string, object>();

            var i = 0;

            if (programs.Count == 0)
            {
                programs = this.programManager.AvailableProgramDefinitions;
            }

            foreach (ProgramInformation pi in programs)
            {
                if (pi.Favorite == null)
                {
                    Dictionary<string, object> programDictionary = new Dictionary<string, object>();

                    // Queried inside the loop, so the best-available instrument is looked up again
                    // for each non-favorite definition.
                    var programList = hearingSystem.GetHearingInstrumentWithBestAvailableState().AllPrograms;

                    foreach (var program in programList)
                    {
                        // Example: definitions with indices 0, 3 and 5, on an instrument with
                        // programs 0 and 5, produce key "0" for program 0 and key "1" for program
                        // 5.
                        if ((ProgramIndex)pi.Index == program.Index)
                        {
                            // Type, environment and streamer flag come from the instrument's
                            // program, while the name and TSG state come from the definition.
                            programDictionary[ModelKey.ProgramType.RawValue] = ProgramType.TypeFromProgram(program);
                            programDictionary[ModelKey.ProgramName.RawValue] = pi.NameHi;
                            programDictionary[ModelKey.ProgramEnvironment.RawValue] = program.UnifiedEnvironmentId;
                            programDictionary[ModelKey.ProgramIndex.RawValue] = (int)program.Index;
                            programDictionary[ModelKey.ProgramHasStreamer.RawValue] = program.HasDevice;
                            programDictionary[ModelKey.ProgramHasTsg.RawValue] = this.programManager.IsTSGEnabled(pi);
                            programDictionary[ModelKey.AdvancedFeatures.RawValue] = AdvancedFeatureModelsForProgram(program);

                            // Starts at -1 so a program with no selected smart adjustment reports
                            // -1; SmartAdjustmentsForProgramIndex overwrites it only on a match.
                            var selected = smartAdjustmentDisabled;
                            programDictionary[ModelKey.SmartAdjustments.RawValue] = SmartAdjustmentsForProgramIndex((int)program.Index, ref selected);
                            programDictionary[ModelKey.ProgramSmartAdjustmentSelection.RawValue] = selected;

                            programsDic[i.ToString()] = programDictionary;
                            i++;
                        }
                    }
                }
            }

            return programsDic;
        }

        int GetDisconnectWhenGoingToBackground()
        {
            // The setting is inverted before conversion: 1 means the connection stays up in the
            // background, 0 means it is dropped.
            return ToInt32(!Mvx.GetSingleton<IConnectionManagerConfiguration>().DisconnectWhenGoingToBackground);
        }

        /// <summary>
        /// Build message for model.
        /// </summary>
        /// <returns>A filled in Message</returns>
        public Message BuildCompleteModelMessage()
        {
            // When nothing is paired, this newly created and empty message is returned unchanged.
            Message message = this.deviceProtocol.CreateMessage();

            if (hearingSystem.AnyPairedHearingInstruments() && this.hearingSystem.GetPairedHearingInstruments().Count > 0)
            {
                ObservableCollection<ProgramInformation> programs = this.programManager.AvailableProgramDefinitions;
                int hiLeftProgramIndex = (int)this.hearingSystem.HILeft.SelectedProgramIndex;
                var hiLeftState = hearingSystem.HILeft.State;

                // Stays -1 in the program-index slots when HIRight is null.
                int hiRightProgramIndex = -1;
                var config = this.hearingSystem.GetHearingSystemConfiguration();

                // The configuration is added first, and it also decides which side fills each
                // indexed slot below.
                message.AddInt(ModelKey.HearingSystemConfiguration, (int)config);

                message.AddInt(ModelKey.ProductInfoPlatformLeft, (int)hearingSystem.HILeft.Info.ProductInfo.Platform);
                message.AddInt(ModelKey.ProductInfoPlatformRight, (int)hearingSystem.HIRight.Info.ProductInfo.Platform);

                if (this.hearingSystem.HIRight != null)
                {
                    hiRightProgramIndex = (int)this.hearingSystem.HIRight.SelectedProgramIndex;
                    var hiRightState = hearingSystem.HIRight.State;
                }

                // A single-sided system sends its one program index in slot 0 and -1 in slot 1; a
                // two-sided system sends left, then right.
                if (config == HearingSystemConfiguration.LeftOnly)
                {
                    message.AddInt(ModelKey.SelectedProgramIndex0, hiLeftProgramIndex);
                    message.AddInt(ModelKey.SelectedProgramIndex1, -1);
                }
                else if (config == HearingSystemConfiguration.RightOnly)
                {
                    message.AddInt(ModelKey.SelectedProgramIndex0, hiRightProgramIndex);
                    message.AddInt(ModelKey.SelectedProgramIndex1, -1);
                }
                else
                {
                    message.AddInt(ModelKey.SelectedProgramIndex0, hiLeftProgramIndex);
                    message.AddInt(ModelKey.SelectedProgramIndex1, hiRightProgramIndex);
                }

                // Volumes and mute flags come from the same getters the partial messages use, so
                // full and partial updates report identical values.
                int microphoneVolume = this.GetMicrophoneVolume();
                message.AddInt(ModelKey.MicrophoneAttenuation, microphoneVolume);
                message.AddBool(ModelKey.MicrophoneAttenuationMuted, this.IsMicrophoneVolumeMuted());

                // StreamerConnected only says whether any device is connected; it is independent
                // of the streamer volume rules.
                message.AddBool(ModelKey.StreamerConnected, this.hearingSystem.AnyConnectedDevices());
                int streamerVolume = this.GetStreamerVolume();
                message.AddInt(ModelKey.StreamerAttenuation, streamerVolume);
                message.AddBool(ModelKey.StreamerAttenuationMuted, this.IsStreamerVolumeMuted());

                // Bass, treble and the three advanced-feature indices are read from a single
                // instrument, the one in the best available state, and are not merged across
                // sides.
                var gainInfo = hearingSystem.GetHearingInstrumentWithBestAvailableState().GainInfo;
                message.AddInt(ModelKey.Bass, gainInfo.Bass);
                message.AddInt(ModelKey.Treble, gainInfo.Treble);
                message.AddInt(ModelKey.Brand, (int)hearingSystem.HILeft.Info.ProductInfo.Brand);
                message.AddInt(ModelKey.DisconnectWhenGoingToBackground, this.GetDisconnectWhenGoingToBackground());

                var selectedProgram = hearingSystem.GetHearingInstrumentWithBestAvailableState().GetSelectedProgram();
                // These feature names must match those used by AdvancedFeatureModelsForProgram and
                // UpdateModelFromMessage. Each value sent is the index of the current feature
                // value.
                message.AddInt(ModelKey.SpeechFocus, selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("Speech.Focus"));
                message.AddInt(ModelKey.NoiseReduction, selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("Pnr.Mode"));
                message.AddInt(ModelKey.WindFilter, selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("WindNoiseReduction"));
            
                // Decides whether advanced features apply per environment. Only the first
                // non-favorite definition that maps to a manual program with a Pnr.Mode descriptor
                // is examined. The flag is set only if that descriptor has exactly 8 values and
                // every side in use is at FalconNeo platform or later.
                bool perEnvironment = false;
                {
                    FeatureDescriptor pnrDescriptor = null;
                    int feature_spans = 0;

                    // At least one manual program must exist
                    foreach (var pi in programs)
                    {
                        if (pi.Favorite == null)
                        {
                            // The inner loop stops at the first manual program with a matching
                            // index even when it has no Pnr.Mode descriptor; the outer loop then
                            // moves on to the next definition.
                            foreach (var program in hearingSystem.GetHearingInstrumentWithBestAvailableState().AllPrograms)
                            {
                                if ((ProgramIndex)pi.Index == program.Index && program.IsManualProgram)
                                {
                                    if (pnrDescriptor == null)
                                    {
                                        pnrDescriptor = AdvancedFeatureForProgram(program, "Pnr.Mode");
                                    }
                                    break;
                                }
                            }
                            if (pnrDescriptor != null)
                            {
                                break;
                            }
                        }
                    }

                    if (pnrDescriptor != null)
                    {
                        feature_spans = pnrDescriptor.FeatureValueDescriptors.Count;
                    }

                    // Example: 8 values in a two-sided system with the left at FalconNeo or later
                    // and the right older gives false; both at FalconNeo or later gives true. Any
                    // other value count gives false.
                    if (feature_spans == 8)
                    {
                        // Exactly 8 feature spans!
                        if (config == HearingSystemConfiguration.LeftOnly)
                        {
                            if (hearingSystem.HILeft.Info.ProductInfo.Platform >= Platform.FalconNeo)
                            {
                                perEnvironment = true;
                            }
                        }
                        else if (config == HearingSystemConfiguration.RightOnly)
                        {
                            if (hearingSystem.HIRight.Info.ProductInfo.Platform >= Platform.FalconNeo)
                            {
                                perEnvironment = true;
                            }
                        }
                        else
                        {
                            if (hearingSystem.HILeft.Info.ProductInfo.Platform >= Platform.FalconNeo)
                            {
                                if (hearingSystem.HIRight.Info.ProductInfo.Platform >= Platform.FalconNeo)
                                {
                                    perEnvironment = true;
                                }
                            }
                        }
                    }
                }

                message.AddBool(ModelKey.AdvancedFeaturePerEnvironment, perEnvironment);

                message.AddBool(ModelKey.Connecting, this.hearingSystem.AnyConnectingHearingInstruments());
                // Entry-flow completion is read with the non-nullable getter, unlike the watch
                // preferences below.
                message.AddBool(ModelKey.EntryFlowCompleted, this.persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed"));
                message.AddBool(ModelKey.InError, this.GetInErrorStatus());

                // The three watch preferences default to false when never stored.
                message.AddBool(ModelKey.SettingsCrownUsed, this.GetWatchSettingsValue("crown_adjustment_preference"));
                message.AddBool(ModelKey.SettingsCrownHapticFeedback, this.GetWatchSettingsValue("haptic_feedback_preference"));


                message.AddBool(ModelKey.SettingsShowSoundEnhancer, this.GetWatchSettingsValue("sound_enhancer_preference"));

                message.AddBool(ModelKey.BatteryLow, this.GetBatteryLowStatus());
                message.AddBool(ModelKey.DemoMode, this.GetDemoMode());

                // Battery levels mirror the program-index slots: the absent side of a single-sided
                // system is sent as -1.
                if (config == HearingSystemConfiguration.LeftOnly)
                {
                    message.AddInt(ModelKey.BatteryLevelLeft, hearingSystem.HILeft.BatteryLevel);
                    message.AddInt(ModelKey.BatteryLevelRight, -1);
                }
                else if (config == HearingSystemConfiguration.RightOnly)
                {
                    message.AddInt(ModelKey.BatteryLevelLeft, -1);
                    message.AddInt(ModelKey.BatteryLevelRight, hearingSystem.HIRight.BatteryLevel);
                }
                else
                {
                    message.AddInt(ModelKey.BatteryLevelLeft, hearingSystem.HILeft.BatteryLevel);
                    message.AddInt(ModelKey.BatteryLevelRight, hearingSystem.HIRight.BatteryLevel);
                }

                // Mix-in and charger states are sent for both sides in every configuration.
                message.AddInt(ModelKey.MixInStateIndex0, GetMixInStateLeft());
                message.AddInt(ModelKey.MixInStateIndex1, GetMixInStateRight());

                message.AddInt(ModelKey.BatteryChargerStateLeft, (int)hearingSystem.HILeft.BatteryChargerState);
                message.AddInt(ModelKey.BatteryChargerStateRight, (int)hearingSystem.HIRight.BatteryChargerState);

                message.AddBool(ModelKey.BatteryChargingSupportedLeft, hearingSystem.HILeft.BatteryChargingSupported);
                message.AddBool(ModelKey.BatteryChargingSupportedRight, hearingSystem.HIRight.BatteryChargingSupported);

                message.AddBool(ModelKey.InCall, this.GetInCallState());

                message.AddBool(ModelKey.DeviceIsVisible, hearingSystem.GetDeviceVisibility(true));

                // Built by GetPrograms, the same code the partial Programs key uses.
                message.AddModel(ModelKey.Programs, this.GetPrograms());

                // Favorites are numbered "0", "1", and so on, in the order they appear among the
                // program definitions, separately from the program numbering.
                // UpdateModelFromMessage resolves FavoriteIsSelected positions with the same
                // count.
                var favoriteDictionary = new Dictionary<string, object>();
                var j = 0;

                foreach (ProgramInformation pi in this.programManager.AvailableProgramDefinitions)
                {
                    if (pi.Favorite != null)
                    {
                        Dictionary<string, object> favoriteProgramDictionary = new Dictionary<string, object>();

                        favoriteProgramDictionary[ModelKey.FavoriteId.RawValue] = pi.Favorite.Id;
                        favoriteProgramDictionary[ModelKey.FavoriteName.RawValue] = pi.Favorite.FriendlyName;
                        favoriteProgramDictionary[ModelKey.FavoriteProgramIndex.RawValue] = pi.Favorite.ProgramIndex;
                        favoriteProgramDictionary[ModelKey.FavoriteIsSelected.RawValue] = pi.Favorite.IsSelected;

                        favoriteDictionary[j.ToString()] = favoriteProgramDictionary;
                        j++;
                    }
                }

                message.AddModel(ModelKey.Favorites, favoriteDictionary);
            }


            return message;
        }

        /// <summary>
        /// Build a partial message. 
        /// </summary>
        /// <param name="key">The key for which to build the message.</param>
        /// <param name="message">An optional message to append to.</param>
        /// <returns>A message containing 'key : value'</returns>
        public Message BuildPartialModelMessageForKey(ModelKey key, Message message = null)
        {
            // A caller can pass a message to collect several keys; each branch below adds to it
            // with AddInt, AddBool or AddModel.
            if (message == null)
            {
                message = this.deviceProtocol.CreateMessage();
            }

            // Nothing is added when no paired instrument exists. Keys without a branch below, such
            // as Favorites, leave the message unchanged.
            var instrument = hearingSystem.GetPairedHearingInstrument();

            if (instrument != null)
            {
                var selectedProgram = instrument.GetSelectedProgram();

                if (key == ModelKey.HearingSystemConfiguration)
                {
                    var config = this.hearingSystem.GetHearingSystemConfiguration();
                    message.AddInt(ModelKey.HearingSystemConfiguration, (int)config);
                }
                else if (key == ModelKey.ProductInfoPlatformLeft)
                {
                    // The platform keys read HILeft or HIRight directly, whatever the
                    // configuration.
                    message.AddInt(ModelKey.ProductInfoPlatformLeft, (int)hearingSystem.HILeft.Info.ProductInfo.Platform);
                }
                else if (key == ModelKey.ProductInfoPlatformRight)
                {
                    message.AddInt(ModelKey.ProductInfoPlatformRight, (int)hearingSystem.HIRight.Info.ProductInfo.Platform);
                }
                else if (key == ModelKey.SelectedProgramIndex0)
                {
                    // Slot 0 comes from the program manager's left definition, not from the
                    // instrument state the full message reads.
                    message.AddInt(key, this.programManager.AvailableProgramInformationLeft.Index);
                }
                else if (key == ModelKey.SelectedProgramIndex1)
                {
                    ushort indexLeft = this.programManager.AvailableProgramInformationLeft.Index;
                    int indexRight = this.programManager.AvailableProgramInformationRight.Index;

                    int index1 = -1;

                    // Slot 1 carries -1 when both sides share a program index. Example: left 2 and
                    // right 2 give -1; left 2 and right 5 give 5.
                    if (indexLeft != indexRight)
                    {
                        index1 = indexRight;
                    }

                    message.AddInt(key, index1);
                }
                else if (key == ModelKey.MicrophoneAttenuation)
                {
                    byte microphoneVolume = GetMicrophoneVolume();
                    message.AddInt(key, microphoneVolume);
                }
                else if (key == ModelKey.MicrophoneAttenuationMuted)
                {
                    message.AddBool(key, this.IsMicrophoneVolumeMuted());
                }
                else if (key == ModelKey.StreamerAttenuation)
                {
                    byte streamerVolume = this.GetStreamerVolume();
                    message.AddInt(key, streamerVolume);
                }
                else if (key == ModelKey.StreamerAttenuationMuted)
                {
                    message.AddBool(key, this.IsStreamerVolumeMuted());
                }
                else if (key == ModelKey.StreamerConnected)
                {
                    message.AddBool(ModelKey.StreamerConnected, this.hearingSystem.AnyConnectedDevices());
                }
                else if (key == ModelKey.Bass)
                {
                    message.AddInt(ModelKey.Bass, this.hearingSystem.GetHearingInstrumentWithBestAvailableState().GainInfo.Bass);
                }
                else if (key == ModelKey.Treble)
                {
                    message.AddInt(ModelKey.Treble, this.hearingSystem.GetHearingInstrumentWithBestAvailableState().GainInfo.Treble);
                }
                else if (key == ModelKey.SpeechFocus)
                {
                    // Feature indices here come from the paired instrument's selected program,
                    // whereas the full message reads the instrument in the best available state.
                    int index = selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("Speech.Focus");
                    message.AddInt(ModelKey.SpeechFocus, index);
                }
                else if (key == ModelKey.NoiseReduction)
                {
                    int index = selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("Pnr.Mode");
                    message.AddInt(ModelKey.NoiseReduction, index);
                }
                else if (key == ModelKey.WindFilter)
                {
                    int index = selectedProgram.GetIndexOfCurrentFeatureValueForFeatureWithName("WindNoiseReduction");
                    message.AddInt(ModelKey.WindFilter, index);
                }
                else if (key == ModelKey.Connecting)
                {
                    message.AddBool(ModelKey.Connecting, this.hearingSystem.AnyConnectingHearingInstruments());
                }
                else if (key == ModelKey.EntryFlowCompleted)
                {
                    message.AddBool(ModelKey.EntryFlowCompleted, this.persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed"));
                }
                else if (key == ModelKey.InError)
                {
                    message.AddBool(key, this.GetInErrorStatus());
                }
                else if (key == ModelKey.SettingsCrownUsed)
                {
                    message.AddBool(key, this.GetWatchSettingsValue("crown_adjustment_preference"));
                }
                else if (key == ModelKey.SettingsCrownHapticFeedback)
                {
                    message.AddBool(key, this.GetWatchSettingsValue("haptic_feedback_preference"));
                }
                else if (key == ModelKey.SettingsShowSoundEnhancer)
                {
                    message.AddBool(key, this.GetWatchSettingsValue("sound_enhancer_preference"));
                }
                else if (key == ModelKey.BatteryLow)
                {
                    // A BatteryLow request also appends both battery levels, with -1 for the
                    // absent side of a single-sided system, so one request refreshes every battery
                    // field.
                    message.AddBool(key, this.GetBatteryLowStatus());

                    var config = this.hearingSystem.GetHearingSystemConfiguration();

                    if (config == HearingSystemConfiguration.LeftOnly)
                    {
                        message.AddInt(ModelKey.BatteryLevelLeft, hearingSystem.HILeft.BatteryLevel);
                        message.AddInt(ModelKey.BatteryLevelRight, -1);
                    }
                    else if (config == HearingSystemConfiguration.RightOnly)
                    {
                        message.AddInt(ModelKey.BatteryLevelLeft, -1);
                        message.AddInt(ModelKey.BatteryLevelRight, hearingSystem.HIRight.BatteryLevel);
                    }
                    else
                    {
                        message.AddInt(ModelKey.BatteryLevelLeft, hearingSystem.HILeft.BatteryLevel);
                        message.AddInt(ModelKey.BatteryLevelRight, hearingSystem.HIRight.BatteryLevel);
                    }
                }
                else if (key == ModelKey.BatteryChargerStateLeft)
                {
                    message.AddInt(ModelKey.BatteryChargerStateLeft, (int)hearingSystem.HILeft.BatteryChargerState);
                }
                else if (key == ModelKey.BatteryChargerStateRight)
                {
                    message.AddInt(ModelKey.BatteryChargerStateRight, (int)hearingSystem.HIRight.BatteryChargerState);
                }
                else if (key == ModelKey.BatteryChargingSupportedLeft)
                {
                    message.AddBool(ModelKey.BatteryChargingSupportedLeft, hearingSystem.HILeft.BatteryChargingSupported);
                }
                else if (key == ModelKey.BatteryChargingSupportedRight)
                {
                    message.AddBool(ModelKey.BatteryChargingSupportedRight, hearingSystem.HIRight.BatteryChargingSupported);
                }
                else if (key == ModelKey.DemoMode)
                {
                    message.AddBool(key, this.GetDemoMode());
                }
                else if (key == ModelKey.MixInStateIndex0)
                {
                    message.AddInt(key, this.GetMixInStateLeft());
                }
                else if (key == ModelKey.MixInStateIndex1)
                {
                    message.AddInt(key, this.GetMixInStateRight());
                }
                else if (key == ModelKey.InCall)
                {
                    message.AddBool(key, this.GetInCallState());
                }
                else if (key == ModelKey.Programs)
                {
                    // Resends the whole programs array, built the same way as in the full message.
                    message.AddModel(ModelKey.Programs, this.GetPrograms());
                }
                else if (key == ModelKey.DisconnectWhenGoingToBackground)
                {
                    message.AddInt(ModelKey.DisconnectWhenGoingToBackground, this.GetDisconnectWhenGoingToBackground());
                }
                else if (key == ModelKey.DeviceIsVisible)
                {
                    message.AddBool(key, hearingSystem.GetDeviceVisibility(true));
                }
            }

            return message;
        }

        /// <summary>
        /// Build partial message model.
        /// </summary>
        /// <param name="key">The key for which to build the message.</param>
        /// <param name="program">The program for which to build the message.</param>
        /// <param name="message">An optional message to append to.</param>
        public Message BuildPartialProgramMessageForKey(ModelKey key, IProgram program, Message message = null)
        {
            // For the three program keys handled here, a new message at the path
            // programs/position/key replaces the one passed in. For any other key, or a null
            // program, the passed or newly created message is returned as it is.
            if (message == null)
            {
                message = this.deviceProtocol.CreateMessage();
            }

            if (key == ModelKey.ProgramSmartAdjustmentSelection)
            {
                if (program != null)
                {
                    // Position follows GetPrograms numbering; PositionOfProgram returns -1 when
                    // the program has no entry there.
                    var position = this.PositionOfProgram(program);

                    // Reads the selected definition index of the adjustment set for this program
                    // and its environment.
                    var index = smartManager.GetAdjustmentFromEnvironment((int)program.Index, (int)program.UnifiedEnvironmentId).SelectedDefinitionIndex;

                    message = this.deviceProtocol.CreateMessage(new string[] { ModelKey.Programs.RawValue, position.ToString(), key.RawValue }, index);
                }
            }
            else if (key == ModelKey.SmartAdjustments)
            {
                if (program != null)
                {
                    var position = this.PositionOfProgram(program);
                    // The selection found by SmartAdjustmentsForProgramIndex is discarded; only
                    // the adjustment list is sent.
                    var tempIndex = 0;

                    Dictionary<string, object> smartAdjustments = this.SmartAdjustmentsForProgramIndex((int)program.Index, ref tempIndex);

                    message = this.deviceProtocol.CreateMessage(new string[] { ModelKey.Programs.RawValue, position.ToString(), key.RawValue }, smartAdjustments);
                }
            }
            else if (key == ModelKey.ProgramHasStreamer)
            {
                if (program != null)
                {
                    var position = this.PositionOfProgram(program);
                    var hasDevice = program.HasDevice;

                    // The streamer flag is sent as 0 or 1.
                    message = this.deviceProtocol.CreateMessage(new string[] { ModelKey.Programs.RawValue, position.ToString(), key.RawValue }, Convert.ToInt32(hasDevice));
                }
            }

            return message;
        }

        /// <summary>
        /// Build partial message favorite.
        /// </summary>
        /// <param name="key">The key for which to build the message.</param>
        /// <param name="favoriteId">The favorite id on which to build the message.</param>
        /// <param name="message">An optional message to append to.</param>
        public Message BuildPartialFavoriteMessageForKey(ModelKey key, int favoriteId, Message message = null)
        {
            // In this overload the position is the index in the favorite manager's list, and the
            // entry at favorites/position/key is appended to the passed message rather than
            // replacing it.
            if (message == null)
            {
                message = this.deviceProtocol.CreateMessage();
            }

            if (key == ModelKey.FavoriteIsSelected)
            {
                // An id of -1, or an id not in the list, gives position -1; FavoriteAtPosition
                // then returns null and nothing is added.
                var position = this.PositionOfFavoriteId(favoriteId);
                Favorite favorite = this.FavoriteAtPosition(position);

                if (favorite != null)
                {
                    bool isSelected = favorite.IsSelected;
                    Message subMessage = this.deviceProtocol.CreateMessage(new string[] { ModelKey.Favorites.RawValue, position.ToString(), key.RawValue }, isSelected);
                    message.Append(subMessage);
                }
            }

            return message;
        }

        /// <summary>
        /// Build partial message favorite.
        /// </summary>
        /// <param name="key">The key for which to build the message.</param>
        /// <param name="favorite">The Favorite object on which to build the message.</param>
        /// <param name="message">An optional message to append to.</param>
        public Message BuildPartialFavoriteMessageForKey(ModelKey key, Favorite favorite, Message message = null)
        {
            // Unlike the id overload, a found favorite replaces the passed message with a new one
            // at favorites/position/key. A null favorite, another key or an unlisted favorite
            // returns the message unchanged.
            if (message == null)
            {
                message = this.deviceProtocol.CreateMessage();
            }

            if (key == ModelKey.FavoriteIsSelected && favorite != null)
            {
                int position = this.PositionOfFavorite(favorite);

                if (position != -1)
                {
                    bool isSelected = favorite.IsSelected;
                    message = this.deviceProtocol.CreateMessage(new string[] { ModelKey.Favorites.RawValue, position.ToString(), key.RawValue }, isSelected);
                }
            }

            return message;
        }

        /// <summary>
        /// Update model from message.
        /// </summary>
        /// <param name="message">The Message to be interoperated.</param>
        /// <param name="index">The Message array index. param -1 indicates that the value is not an array value</param>
        public void UpdateModelFromMessage(Message message, int index = -1)
        {
            // Updates are applied only while something is paired; otherwise the whole message is
            // ignored.
            if (this.hearingSystem.GetPairedHearingInstruments().Count > 0)
            {
                ModelObserver modelObserver = deviceManager.ModelObserver;
                // Observer notifications are suspended while the keys are applied and re-enabled
                // once the loop has finished.
                modelObserver.DisableUpdateNotifications();

                // The index parameter is read only by the smart-adjustment and favorite-selection
                // branches. It carries a position when this method is reached through
                // UpdateFromArrayMessage, and -1 otherwise.
                foreach (ModelKey key in message.Keys)
                {
                    if (key == ModelKey.SelectedProgramIndex0)
                    {
                        int index0 = message.GetInt(ModelKey.SelectedProgramIndex0);

                        foreach (var pi in programManager.AvailableProgramDefinitions)
                        {
                            // Selects the first non-favorite definition with the received index.
                            // An index with no such definition changes nothing and records no
                            // event.
                            if (pi.Favorite == null && pi.Index == index0)
                            {
                                programManager.ChangeSelectedProgram(pi);

                                _watchTracker.ProgramChanged((int)programManager.GetCurrentSelectedProgramIndex().Value, programManager.GetCurrentSelectedEnvironmentID(), programManager.IsInFavorite);
                                break;
                            }
                        }
                    }
                    else if (key == ModelKey.MicrophoneAttenuation)
                    {
                        int val = message.GetInt(key);

                        // The old UI value is taken from the left side before the write, so the
                        // tracker gets both the previous and the new value.
                        var uiValue = VolumeMapper.FromVolumeToUi(hearingSystem.HILeft.MicrophoneVolume.CurrentVolume);
                        // Each side's volume is read, changed and assigned back so the property
                        // setter receives it; both sides get the same raw value.
                        Volume volume = hearingSystem.HILeft.MicrophoneVolume;
                        volume.CurrentVolume = (byte)val;
                        hearingSystem.HILeft.MicrophoneVolume = volume;

                        Volume volumes = hearingSystem.HIRight.MicrophoneVolume;
                        volumes.CurrentVolume = (byte)val;
                        hearingSystem.HIRight.MicrophoneVolume = volumes;

                        var x = val / 254 - 1;

                        _watchTracker.MicrophoneVolume(uiValue, VolumeMapper.FromSliderToUi(x), programManager.GetCurrentSelectedEnvironmentID(), (int)programManager.GetCurrentSelectedProgramIndex().Value, "Volume", programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.MicrophoneAttenuationMuted)
                    {
                        bool val = message.GetBool(key);

                        Volume volume = hearingSystem.HILeft.MicrophoneVolume;
                        volume.Muted = val;
                        hearingSystem.HILeft.MicrophoneVolume = volume;

                        Volume volumes = hearingSystem.HIRight.MicrophoneVolume;
                        volumes.Muted = val;
                        hearingSystem.HIRight.MicrophoneVolume = volumes;

                        _watchTracker.MicrophoneMute(val, (uint)programManager.GetCurrentSelectedProgramIndex().Value, (int)programManager.GetCurrentSelectedEnvironmentID(), programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.StreamerAttenuation)
                    {
                        int val = message.GetInt(key);

                        var uivalue = VolumeMapper.FromVolumeToUi(hearingSystem.HILeft.DeviceVolume.CurrentVolume);

                        // Only sides with a connected streaming device are written, but the
                        // tracker is called in every case.
                        if (hearingSystem.HILeft.IsDeviceConnected)
                        {
                            Volume volume = hearingSystem.HILeft.DeviceVolume;
                            volume.CurrentVolume = (byte)val;
                            hearingSystem.HILeft.DeviceVolume = volume;
                        }

                        if (hearingSystem.HIRight.IsDeviceConnected)
                        {
                            Volume volumes = hearingSystem.HIRight.DeviceVolume;
                            volumes.CurrentVolume = (byte)val;
                            hearingSystem.HIRight.DeviceVolume = volumes;
                        }

                        var x = val / 254 - 1;

                        _watchTracker.StreamerVolume(uivalue, VolumeMapper.FromSliderToUi(x), programManager.GetCurrentSelectedEnvironmentID(), (int)programManager.GetCurrentSelectedProgramIndex().Value, programManager.GetCurrentSelectedProgram().DeviceType.ToString(), programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.StreamerAttenuationMuted)
                    {
                        bool val = message.GetBool(key);

                        if (hearingSystem.HILeft.IsDeviceConnected)
                        {
                            Volume volume = hearingSystem.HILeft.DeviceVolume;
                            volume.Muted = val;
                            hearingSystem.HILeft.DeviceVolume = volume;
                        }

                        if (hearingSystem.HIRight.IsDeviceConnected)
                        {
                            Volume volumes = hearingSystem.HIRight.DeviceVolume;
                            volumes.Muted = val;
                            hearingSystem.HIRight.DeviceVolume = volumes;
                        }


                        _watchTracker.StreamerMute(val, (uint)programManager.GetCurrentSelectedProgramIndex().Value, (int)programManager.GetCurrentSelectedEnvironmentID(), programManager.GetCurrentSelectedProgram().DeviceType.ToString(), programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.Bass)
                    {
                        int val = message.GetInt(key);

                        // Both sides receive the same value. The tracker call comes before the
                        // write-back assignments to the instruments.
                        GainInfo gainInfo = hearingSystem.HILeft.GainInfo;
                        gainInfo.Bass = val;

                        GainInfo gainInfos = hearingSystem.HIRight.GainInfo;
                        gainInfos.Bass = val;

                        _watchTracker.Bass(hearingSystem.HILeft.GainInfo.Bass, gainInfo.Bass, hearingSystem.HIRight.GainInfo.Bass, gainInfos.Bass, programManager.GetCurrentSelectedEnvironmentID(), (uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.IsInFavorite);


                        hearingSystem.HILeft.GainInfo = gainInfo;
                        hearingSystem.HIRight.GainInfo = gainInfos;
                    }
                    else if (key == ModelKey.Treble)
                    {
                        int val = message.GetInt(key);

                        GainInfo gainInfo = hearingSystem.HILeft.GainInfo;
                        gainInfo.Treble = val;

                        GainInfo gainInfos = hearingSystem.HIRight.GainInfo;
                        gainInfos.Treble = val;


                        _watchTracker.Treble(hearingSystem.HILeft.GainInfo.Treble, gainInfo.Treble, hearingSystem.HIRight.GainInfo.Treble, gainInfos.Treble, programManager.GetCurrentSelectedEnvironmentID(), (uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.IsInFavorite);

                        hearingSystem.HILeft.GainInfo = gainInfo;
                        hearingSystem.HIRight.GainInfo = gainInfos;
                    }
                    else if (key == ModelKey.SpeechFocus)
                    {
                        int val = message.GetInt(key);

                        var instrumentLeft = hearingSystem.HILeft;
                        var instrumentRight = hearingSystem.HIRight;

                        // Only sides whose attributes have been read are changed; a side that is
                        // still connecting keeps its previous feature value.
                        if (instrumentLeft.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentLeft.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("Speech.Focus", val);
                        }

                        if (instrumentRight.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentRight.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("Speech.Focus", val);
                        }

                        // The tracker records the feature value name read back, after the write,
                        // from the paired instrument's selected program.
                        var selectedProgram = hearingSystem.GetPairedHearingInstrument().GetSelectedProgram();

                        _watchTracker.Speech(selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Speech.Focus"), programManager.GetCurrentSelectedEnvironmentID(), (uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.NoiseReduction)
                    {
                        int val = message.GetInt(key);

                        var instrumentLeft = hearingSystem.HILeft;
                        var instrumentRight = hearingSystem.HIRight;

                        if (instrumentLeft.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentLeft.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("Pnr.Mode", val);
                        }

                        if (instrumentRight.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentRight.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("Pnr.Mode", val);
                        }

                        var selectedProgram = hearingSystem.GetPairedHearingInstrument().GetSelectedProgram();


                        _watchTracker.Noise(selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode"), programManager.GetCurrentSelectedEnvironmentID(), (uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.WindFilter)
                    {
                        int val = message.GetInt(key);

                        var instrumentLeft = hearingSystem.HILeft;
                        var instrumentRight = hearingSystem.HIRight;

                        if (instrumentLeft.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentLeft.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("WindNoiseReduction", val);
                        }

                        if (instrumentRight.State == HearingInstrumentState.ConnectedAndAttributesRead)
                        {
                            instrumentRight.GetSelectedProgram().SetCurrentFeatureValueToFeatureValueWithIndex("WindNoiseReduction", val);
                        }

                        var selectedProgram = hearingSystem.GetPairedHearingInstrument().GetSelectedProgram();

                        _watchTracker.Wind(selectedProgram.GetCurrentFeatureValueNameForFeatureWithName("WindNoiseReduction"), programManager.GetCurrentSelectedEnvironmentID(), (uint)programManager.GetCurrentSelectedProgramIndex().Value, programManager.IsInFavorite);
                    }
                    else if (key == ModelKey.Programs)
                    {
                        Message arrayMessage = message.GetMessage(ModelKey.Programs);
                        // Each element of the nested array is applied by a recursive call that
                        // carries its position as index.
                        this.UpdateFromArrayMessage(arrayMessage);
                    }
                    else if (key == ModelKey.ProgramSmartAdjustmentSelection)
                    {
                        // A selection outside an array carries no program position and is ignored.
                        // The index is a position in the list built by GetPrograms, so it is
                        // resolved with the same numbering.
                        ProgramInformation pi = index != -1 ? ProgramDefinitionsByPosition().ElementAtOrDefault(index) : null;
                        if (pi != null)
                        {

                            // The current selection is found by listing the program's adjustments,
                            // which sets currentAdj only when one is selected.
                            var selectedAdjustment = message.GetInt(ModelKey.ProgramSmartAdjustmentSelection);
                            int currentAdj = smartAdjustmentDisabled;
                            SmartAdjustmentsForProgramIndex(pi.Index, ref currentAdj);
                            var smartAdjustment = smartManager.GetAdjustmentFromEnvironment(pi.Index, -1);

                            // Receiving -1 while an adjustment is active undoes it on both sides
                            // and clears the selection. The tracker runs first, with the ids of
                            // the adjustment being turned off.
                            if (selectedAdjustment == smartAdjustmentDisabled && currentAdj != smartAdjustmentDisabled)
                            {
                                _watchTracker.QuickButton(smartAdjustment.Adjustments[currentAdj].EnvironmentId, pi.Index, smartAdjustment.Adjustments[currentAdj].Id, false);

                                smartManager.ApplyUndoAdjustmentToInstrument(hearingSystem.HILeft, smartAdjustment, null);
                                smartManager.ApplyUndoAdjustmentToInstrument(hearingSystem.HIRight, smartAdjustment, null);
                                smartAdjustment.SelectDefinitionWithIndex(smartAdjustmentDisabled);
                            }
                            else if (selectedAdjustment != currentAdj && selectedAdjustment != smartAdjustmentDisabled && selectedAdjustment >= 0 && selectedAdjustment < smartAdjustment.Adjustments.Count)
                            {
                                // A new, in-range selection is applied to both sides and then
                                // recorded. Example: with 3 adjustments and adjustment 1 current,
                                // receiving 2 applies it; receiving 1 or 3 does nothing; receiving
                                // -1 when none is active also does nothing.
                                var definition = smartAdjustment.Adjustments[selectedAdjustment];

                                smartManager.ApplyAdjustmentToInstrument(hearingSystem.HILeft, smartAdjustment, definition);
                                smartManager.ApplyAdjustmentToInstrument(hearingSystem.HIRight, smartAdjustment, definition);
                                smartAdjustment.SelectDefinitionWithIndex(selectedAdjustment);

                                _watchTracker.QuickButton(definition.EnvironmentId, pi.Index, definition.Id, true);
                            }
                        }
                    }
                    else if (key == ModelKey.Favorites)
                    {
                        Message arrayMessage = message.GetMessage(ModelKey.Favorites);
                        this.UpdateFromArrayMessage(arrayMessage);
                    }
                    else if (key == ModelKey.FavoriteIsSelected)
                    {
                        var selected = message.GetBool(ModelKey.FavoriteIsSelected);

                        // Only a true value acts; receiving false deselects nothing.
                        if (selected)
                        {
                            var tempIndex = 0;

                            foreach (var pi in programManager.AvailableProgramDefinitions)
                            {
                                if (pi.Favorite != null)
                                {
                                    // index counts favorites in definition order, matching the
                                    // numbering of the full message. Example: index 1 selects the
                                    // second favorite. The default -1 never matches, so a
                                    // top-level FavoriteIsSelected is ignored.
                                    if (index == tempIndex)
                                    {
                                        programManager.ChangeSelectedProgram(pi);
                                        _watchTracker.ProgramChanged((int)programManager.GetCurrentSelectedProgramIndex().Value, programManager.GetCurrentSelectedEnvironmentID(), programManager.IsInFavorite);
                                        break;
                                    }

                                    tempIndex++;
                                }
                            }
                        }
                    }
                }

                // Runs only after every key of this message has been applied.
                modelObserver.EnableUpdateNotifications();
            }
        }

        /// <summary>
        /// Update array of messages
        /// </summary>
        /// <param name="arrayMessage">The Message.</param>
        void UpdateFromArrayMessage(Message arrayMessage)
        {
            // Raw keys are positions written as decimal text, such as "0" and "1"; int.Parse
            // throws on any other text.
            foreach (string rawKeys in arrayMessage.RawKeys)
            {
                Message subMessage = arrayMessage.GetMessage(rawKeys);

                this.UpdateModelFromMessage(subMessage, int.Parse(rawKeys));
            }
        }

        /// <summary>
        /// Returns the position in the list built by GetPrograms, the numbering that
        /// ProgramDefinitionsByPosition follows, or -1 if not found.
        /// </summary>
        int PositionOfProgram(IProgram program)
        {
            // Counts through ProgramDefinitionsByPosition and returns the first match, so a
            // definition listed more than once is found at its first position.
            if (program != null)
            {
                var i = 0;

                foreach (ProgramInformation pi in this.ProgramDefinitionsByPosition())
                {
                    if ((ProgramIndex)pi.Index == program.Index)
                    {
                        return i;
                    }

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// The definitions in the order and numbering of GetPrograms: each non-favorite once for
        /// every program of the instrument in the best available state with its index.
        /// </summary>
        IEnumerable<ProgramInformation> ProgramDefinitionsByPosition()
        {
            // The program list is read once, when this is called; the query itself is lazy and
            // runs when the caller enumerates it. SelectMany yields a definition once per matching
            // program, reproducing the entries GetPrograms creates. Example: definitions 0, 3 and
            // 5 with programs 0 and 5 give position 0 for definition 0 and position 1 for
            // definition 5.
            var programList = hearingSystem.GetHearingInstrumentWithBestAvailableState().AllPrograms;

            return this.programManager.AvailableProgramDefinitions.Where(pi => pi.Favorite == null)
                .SelectMany(pi => programList.Where(program => (ProgramIndex)pi.Index == program.Index).Select(program => pi));
        }

        /// <summary>
        /// Linear search by id in the favorite manager's list; a null favorite or no match gives
        /// -1.
        /// </summary>
        int PositionOfFavorite(Favorite favorite)
        {
            if (favorite != null)
            {
                var i = 0;

                foreach (Favorite pi in this.favoriteManager.Favorites)
                {
                    if (pi.Id == favorite.Id)
                    {
                        return i;
                    }

                    i++;
                }
            }

            return -1;
        }

        int PositionOfFavoriteId(int favoriteId)
        {
            // Same search by raw id; -1 means no favorite and returns -1 without scanning.
            if (favoriteId != -1)
            {
                var i = 0;

                foreach (Favorite pi in this.favoriteManager.Favorites)
                {
                    if (pi.Id == favoriteId)
                    {
                        return i;
                    }

                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first favorite with that id, or null when there is none.
        /// </summary>
        Favorite FavoriteWithId(int favoriteId)
        {
            foreach (Favorite pi in this.favoriteManager.Favorites)
            {
                if (pi.Id == favoriteId)
                {
                    return pi;
                }
            }

            return null;
        }

        Favorite FavoriteAtPosition(int position)
        {
            // Maps position -1 to null; any other value indexes the list directly, so it must lie
            // within the list.
            if (position != -1)
            {
                return this.favoriteManager.Favorites[position];
            }

            return null;
        }

        /// <summary>
        /// Builds the advanced-feature array for one program in a fixed order: speech, noise, wind.
        /// Keys stay contiguous because index advances only for features the program has. Example:
        /// a program without Speech.Focus gets noise at "0" and wind at "1".
        /// </summary>
        Dictionary<string, object> AdvancedFeatureModelsForProgram(IProgram program)
        {
            Dictionary<string, object> featureModels = new Dictionary<string, object>();

            var index = 0;

            this.AdvancedFeatureModelForProgram(program, ref index, FeatureType.Speech, "Speech.Focus", featureModels);
            this.AdvancedFeatureModelForProgram(program, ref index, FeatureType.Noise, "Pnr.Mode", featureModels);
            this.AdvancedFeatureModelForProgram(program, ref index, FeatureType.Wind, "WindNoiseReduction", featureModels);

            return featureModels;
        }

        void AdvancedFeatureModelForProgram(IProgram program, ref int index, FeatureType type, string featureName, Dictionary<string, object> featureModels)
        {
            // A missing descriptor adds no entry and leaves index as it was.
            FeatureDescriptor featureDescriptor = AdvancedFeatureForProgram(program, featureName);

            if (featureDescriptor != null)
            {
                Dictionary<string, object> featureModel = new Dictionary<string, object>();

                // Each entry carries the feature type, the index of its current value, and the
                // number of values the descriptor lists.
                var currentFeatureValueIndex = program.GetIndexOfCurrentFeatureValueForFeatureWithName(featureName);
                var featureValueCount = featureDescriptor.FeatureValueDescriptors.Count;

                featureModel[ModelKey.AdvancedFeatureType.RawValue] = type.RawValue;
                featureModel[ModelKey.AdvancedFeatureValue.RawValue] = currentFeatureValueIndex;
                featureModel[ModelKey.AdvancedFeatureSpan.RawValue] = featureValueCount;

                featureModels[index.ToString()] = featureModel;

                index++;
            }
        }

        bool IsAdvancedFeatureEnabledForProgram(IProgram program, string featureName)
        {
            // True exactly when the program has a descriptor for the named feature.
            FeatureDescriptor featureDescriptor = AdvancedFeatureForProgram(program, featureName);

            if (featureDescriptor != null)
            {
                return true;
            }

            return false;

        }
        FeatureDescriptor AdvancedFeatureForProgram(IProgram program, string featureName)
        {
            // All feature-descriptor lookups by name in this class go through here.
            return program.GetFeatureDescriptorForFeatureWithName(featureName);
        }

        /// <summary>
        /// Lists a program's smart adjustments under keys "0", "1", and so on. The ref argument is
        /// set to the position of the selected definition and left untouched when none is selected,
        /// which is why callers preset it.
        /// </summary>
        Dictionary<string, object> SmartAdjustmentsForProgramIndex(int programIndex, ref int selectedSmartAdjustment)
        {
            Dictionary<string, object> smartAdjustments = new Dictionary<string, object>();
            // Environment -1 is passed here, the same value UpdateModelFromMessage uses, so both
            // paths read the same adjustment set.
            SmartAdjustments smartAdjustment = smartManager.GetAdjustmentFromEnvironment(programIndex, -1);

            var i = 0;

            foreach (SmartAdjustmentDefinition definition in smartAdjustment.Adjustments)
            {
                Dictionary<string, object> singleAdjustment = new Dictionary<string, object>();
                // Titles come from the string resources in the current resource culture;
                // ResourceManager.GetString returns null for a key with no resource.
                singleAdjustment[ModelKey.SmartAdjustmentTitle.RawValue] = Strings.ResourceManager.GetString(definition.Key, Strings.Culture);

                // The selected definition is matched with ==; when nothing matches, the caller's
                // preset value stays.
                if (smartAdjustment.SelectedDefinition == definition)
                {
                    selectedSmartAdjustment = i;
                }
                smartAdjustments[i.ToString()] = singleAdjustment;
                i++;
            }

            return smartAdjustments;
        }
    }
}
