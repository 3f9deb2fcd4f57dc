using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BLE;
using Common;
using Common.Logging;
using BLE.HI;

namespace Model
{
    public class HIPlatformBindingDemo : HIPlatformBindingBase
    {
        /// <summary>
        /// Slot positions inside StandardFeatures; impulse noise reduction is the ninth slot, at
        /// index 8.
        /// </summary>
        const int DemoIndexPnr = 0;
        const int DemoIndexBeamWidthLevel = 1;
        const int DemoIndexBandSplitLevel = 2;
        const int DemoIndexWindNoiseReduction = 3;
        const int DemoIndexImpulseNoiseReduction = 8;
        const int DemoIndexLowpassCutoffFrequency = 4;
        const int DemoIndexHighpassCutoffFrequency = 5;
        const int DemoIndexAmplitudeModulation = 6;
        const int DemoIndexNatureSounds = 7;

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HIPlatformBindingDemo>();

        private readonly IHearingModel _model;
        private readonly string _demoModeConfigurationJSON;

        public HIPlatformBindingDemo(IHearingModel model)
        {
            Logger.Debug("HIPlatformBindingDemo Constructor");
            _model = model;
        }

        /// <summary>
        /// A binding that attaches instruments with the demo setup of the given JSON text.
        /// </summary>
        public HIPlatformBindingDemo(string demoModeConfigurationJSON)
        {
            _demoModeConfigurationJSON = demoModeConfigurationJSON;
        }

        public override Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrumentParam, IHIPlatform hiPlatformParam, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null)
        {
            AttachDemoHearingInstrument(hearingInstrumentParam, DemoModeConfiguration.LoadDemoModeConfiguration(_demoModeConfigurationJSON), hiPlatformParam);
            return Task.CompletedTask;
        }

        private void CheckThatAttributeExistsForProperty(Type type, string propertyName, Type attrType)
        {
            var prop = type.GetRuntimeProperties()
                .FirstOrDefault(p => p.Name == propertyName);
            if (prop == null)
            {
                throw new Exception("Broken code assumption related to property !!!");
            }

            var attr = prop.GetCustomAttribute(attrType);
            if (attr == null)
            {
                throw new Exception("Broken code assumption related to attribute !!!");
            }
        }

        public override HIAdvertisementPackage CreateBLEAdvertisementPackage()
        {
            return null;
        }

        public void AttachDemoHearingInstrument(IHearingInstrument hearingInstrumentParam,
            DemoModeConfiguration demoModeConfiguration, IHIPlatform platform = null)
        {

            Logger.Trace("AttachHearingInstrumentToHIPlatform Side: {0}", hearingInstrumentParam.Side);
            // Only the concrete HearingInstrument can be used, because the model setters below are
            // not on the interface.
            _hearingInstrument = hearingInstrumentParam as HearingInstrument ??
                                 throw new InvalidCastException("Argument must be a HearingInstrument");
            _hearingInstrument.DemoMode = true;
            // May be null; the demo then runs without platform programming routines.
            _hiPlatform = platform; // this gives access to Pal4 programming routines

            DemoHearingInstrumentDescriptor hearingInstrumentDescriptor =
                demoModeConfiguration.DemoHearingInstrumentDescriptor;

            HearingInstrumentInfo info = HearingInstrumentInfo.Default();
            // Right and left get different fixed addresses, HIIDs and serial numbers so the two
            // sides stay distinct.
            info.BluetoothAddress = _hearingInstrument.Side == HearingInstrumentSide.Right ? 137032494743552UL : 137032494743553UL;
            info.HIID = _hearingInstrument.Side == HearingInstrumentSide.Right
                ? new byte[]
                {
                    0x8c, 0x76, 0xf5, 0x4b, 0xb6, 0xf4, 0x43, 0x08, 0xaa, 0x11, 0x91, 0xd8, 0x1c, 0xee, 0xbb, 0x24, 0,
                    0, 0, 0
                }
                : new byte[]
                {
                    0x52, 0xb4, 0xbe, 0x39, 0x50, 0xb6, 0xe8, 0x2c, 0xb2, 0x9c, 0xee, 0xbd, 0x0c, 0xbf, 0x05, 0xaa, 0,
                    0, 0, 1
                };
            info.FirmwareRevision = "L674P674C40";
            info.ModelNumber = hearingInstrumentDescriptor.ModelNumber;
            info.SerialNumber = _hearingInstrument.Side == HearingInstrumentSide.Right ? "1600800000" : "1600800001";
            info.OwnId = "OwnId";
            info.OtherId = "OtherId";
            info.DeviceId = hearingInstrumentDescriptor.DeviceId;
            info.DeviceName = hearingInstrumentDescriptor.DeviceName;

            //Forward overrule of some fields used for dynamic UI adjustments in connecting screen
			if (info.DeviceName.Contains(".D1."))
			{
			    info.FirmwareRevision = "D1C01080101";
			}
			else if (info.DeviceName.Contains(".D2."))
			{
			    info.FirmwareRevision = "D2C01080101";
			}
			else if (info.DeviceName.Contains(".P5."))
			{
			    info.FirmwareRevision = "LE543P544";
			}
			
            info.PrivateLabelId = 0;
            // Info must be set first: the platform checks, GainInfo and NbOfStandardFeatures below
            // all read it.
            _hearingInstrument.Info = info;

            _hearingInstrument.State = HearingInstrumentState.Connected;
            _hearingInstrument.SetRSSI(HearingGlobals.RSSIFullSignalInDb);
            _hearingInstrument.BatteryLevel = HearingGlobals.MaxBatteryLevel;
            _hearingInstrument.BatteryChargerState = HIBatteryChargerState.NotCharging;
            _hearingInstrument.MixInState = HIMixInState.NoMixIn;
            _hearingInstrument.IsStreamingAudio = false;
            _hearingInstrument.GainInfo = GainInfo.Default(_hearingInstrument.Info);
            _hearingInstrument.IsReceiverInEarSupported = _hearingInstrument.Info.ProductInfo.Platform >= ProductInformationPlatform.Palpatine5;
            _hearingInstrument.MicrophoneVolume = _hearingInstrument.DefaultMicrophoneVolume;
            _hearingInstrument.DeviceVolume = _hearingInstrument.DefaultDeviceVolume;
            _hearingInstrument.IsDeviceConnected = false;
            _hearingInstrument.SatisfyActivated = false;
            _hearingInstrument.SatisfyProgress = HearingGlobals.SatisfyProgressCompleted;
            _hearingInstrument.GainInfoEnabled = true;
            _hearingInstrument.Melody = HearingInstrumentMelody.Program1Selected;
            _hearingInstrument.Led = HearingInstrumentLed.Program1;
            _hearingInstrument.IsRFTEnabled = true;
            _hearingInstrument.IsRFUEnabled = true;
            
            var demoProgramDescriptorList = hearingInstrumentDescriptor.DemoProgramDescriptors;
            
            // Depends on the padded list of 32 descriptors; an unpadded list would throw here.
            var bv = new BitVector(HearingGlobals.NbOfHearingInstrumentPrograms);
            for (int i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; ++i)
            {
                bv[i] = demoProgramDescriptorList[i].IsFitted;
            }

            ApplyProgramIsFitted(bv);

            var availablePrograms =
                new BitVector(HearingGlobals.NbOfHearingInstrumentPrograms);
            for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
            {
                // && binds tighter than ||, so programs 0-3 are always available and 6-8 only when
                // fitted.
                availablePrograms[i] = i >= 0 && i <= 3 ||
                                       i >= 6 && i <= 8 &&
                                       bv[i];
            }
            ApplyProgramIsAvailable(availablePrograms);

            uint[] environmentIds = new uint[HearingGlobals.NbOfHearingInstrumentPresets];
            for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentManualPrograms; ++i)
            {
                PresetIndex pi = HearingGlobals.PresetIndexFromProgramIndex((ProgramIndex)i);
                environmentIds[(int)pi] = demoProgramDescriptorList[i].EnvironmentId;
            }
            // Phone presets get fixed ids; only the first four programs take their environment ids
            // from the JSON.
            environmentIds[(int)PresetIndex.PhoneNA] = 5;
            environmentIds[(int)PresetIndex.PhoneRA] = 10;
            environmentIds[(int)PresetIndex.PhoneNB] = 11;
            ApplyProgramEnvironmentIds(environmentIds);

            var programInputModes = demoProgramDescriptorList.Select(p => (byte) p.InputMode).ToArray();
            // Programs 5 to 10 get fixed input modes in place of the values from the descriptors.
            programInputModes[5] = 8;
            programInputModes[6] = 7;
            programInputModes[7] = 7;
            programInputModes[8] = 7;
            programInputModes[9] = 7;
            programInputModes[10] = 7;
            ApplyProgramInputModes(programInputModes);

            // Programs 6 to 10 get fixed categories in place of the values from the descriptors.
            var programCategories = demoProgramDescriptorList.Select(p => p.Category).ToList();
            programCategories[6] = ProgramCategory.DeviceStreamer;
            programCategories[7] = ProgramCategory.DeviceStreamer;
            programCategories[8] = ProgramCategory.DeviceStreamer;
            programCategories[9] = ProgramCategory.NoDevice;
            programCategories[10] = ProgramCategory.DeviceStreamer;
            // Categories and accessory types must be applied before names, because the name
            // translator reads each program's accessory type.
            ApplyProgramCategories(programCategories);
            
            var programAccessoryTypes = demoProgramDescriptorList.Select(p => p.AccessoryType).ToList();
            ApplyProgramAccessoryTypes(programAccessoryTypes);

            var programNames = demoProgramDescriptorList.Select(p => p.Name).ToList();
            ApplyProgramNames(programNames);

            var programStandardFeaturesList =
                demoProgramDescriptorList.Select(p => p.StandardFeatures).ToList();
            // Runs after environment ids are set, because the feature lookup is keyed on each
            // program's unified environment id.
            ApplyProgramStandardFeatures(programStandardFeaturesList);
            
            _hearingInstrument.AvailableProgramsVersion = 7; //Android wave 2 - new default value sent by hearaid  
            _hearingInstrument.LastFittedId = 0x58509D78; //Android wave 2 - demo date
            _hearingInstrument.SelectedProgramIndex = ProgramIndex.P1;

            // Default volumes are set after DeviceVolume was copied from the old defaults, so they
            // take effect only on a later reset.
            Volume vol = Volume.Default();
            vol.CurrentVolume = hearingInstrumentDescriptor.DefaultAttenuation;
            _hearingInstrument.DefaultMicrophoneVolume = vol;
            _hearingInstrument.DefaultDeviceVolume = vol;

            _hearingInstrument.IsRemoteControlPaired = true;
            _hearingInstrument.IsBTBPaired = true;
        }

        private void ApplyProgramNames(IList<string> names)
        {
            for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
            {
                var p = _hearingInstrument.GetProgramForIndex((ProgramIndex)i);
                // A name from the translator wins; the JSON name is used only when there is no
                // translator or it returns null.
                string name = HearingModel.GetDemoModeProgramNameDeleg()?.Invoke((int)p.UnifiedEnvironmentId, p.AccessoryType)
                              ?? names[i];
                (p as Program)?.SetFittedName(name);
            }
        }

        private void ApplyProgramCategories(IList<ProgramCategory> categories)
        {
            for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
            {
                var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                if (program != null)
                {
                    program.Category = categories[i];
                }
            }
        }

        private void ApplyProgramAccessoryTypes(IList<ProgramAccessoryType> accessoryTypes)
        {
            for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
            {
                var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                if (program != null)
                {
                    program.AccessoryType = accessoryTypes[i];
                }
            }
        }

        private int GetStandardFeaturesIndexForFeatureWithName(string featureName)
        {
            switch (featureName)
            {
                case "Pnr.Mode":
                    return DemoIndexPnr;
                case "Directionality.BeamwidthLevel":
                    return DemoIndexBeamWidthLevel;
                case "Directionality.BandsplitLevel":
                    return DemoIndexBandSplitLevel;
                case "WindNoiseReduction":
                    return DemoIndexWindNoiseReduction;
                case "ImpulseNoiseReductionModeRecipe":
                    return DemoIndexImpulseNoiseReduction;
                case "Tsg.LowpassCutoffFrequency":
                    return DemoIndexLowpassCutoffFrequency;
                case "Tsg.HighpassCutoffFrequency":
                    return DemoIndexHighpassCutoffFrequency;
                case "Tsg.AmplitudeModulationAttenuation":
                    return DemoIndexAmplitudeModulation;
                case "Tsg.NaturalSound":
                    return DemoIndexNatureSounds;
                default:
                    return -1;
            }
        }

        private void ApplyProgramStandardFeatures(List<Dictionary<string, string>> standardFeaturesDescriptorList)
        {
            var platform = _hearingInstrument.Info.ProductInfo.Platform;
            switch (platform)
            {
                case ProductInformationPlatform.Palpatine4:
                    // Palpatine4 is left out because its standard features come from the fitting
                    // mode.
                    return; //Do not care as standard features are derived from fitting mode
            }

            var demoPrograms = _hearingInstrument.StdFeaturesPrograms;
            var programSession = new FeatureDatabaseSession();
            var nbmatchingRows = programSession.PerformQueryForPlatform(platform,
                _hearingInstrument.Info.ProductInfo.FormFactor,
                demoPrograms.Select(p => p.UnifiedEnvironmentId).ToList());

            // No rows in the feature database means programs keep whatever standard features they
            // already had.
            if (nbmatchingRows == 0)
            {
                return;
            }

            var checker = HearingModel.GetHearingInstrumentCheckerFactory().CreateInstance().Result;
            checker.HearingInstrumentInfo = _hearingInstrument.Info;

            foreach (Program program in demoPrograms)
            {
                StandardFeatures sf = StandardFeatures.Default(NbOfStandardFeatures);

                Dictionary<string, string> standardFeaturesDescriptor =
                    standardFeaturesDescriptorList[(int) program.Index];
                if (standardFeaturesDescriptor != null)
                {
                    var TSGEnabled = false;
                    foreach (var sfvPairs in standardFeaturesDescriptor)
                    {
                        string featureName = sfvPairs.Key;
                        string featureValueName = sfvPairs.Value;

                        // Skip the list if the ImpulseNoiseReductionModeRecipe feature for not expected Hm
                        if ("ImpulseNoiseReductionModeRecipe" == featureName &&
                            sf.NbOfStandardFeatures <= DemoIndexImpulseNoiseReduction)
                        {
                            continue;
                        }

                        //PALP5-6628 - Special treatment of the nature sound value because it is variant dependant in FittingDB
                        if ("Tsg.NaturalSound" == featureName)
                        {
                            // The value name is turned into its unified name and back for this
                            // side, because the stored name differs by variant.
                            featureValueName = AdvancedFeaturesGlobals
                                .DeriveNatureSoundsFeatureValueNameFromNatureSoundsUnifiedFeatureValueName(
                                    AdvancedFeaturesGlobals
                                        .DeriveNatureSoundsUnifiedFeatureValueNameFromNatureSoundsFeatureValueName(
                                            featureValueName), _hearingInstrument.Side);
                        }

                        TSGEnabled |= AdvancedFeaturesGlobals.FeatureNamesTinnitusManager.Contains(featureName);

                        int index = GetStandardFeaturesIndexForFeatureWithName(featureName);
                        // Unknown names and slots past this platform's feature count are skipped,
                        // so the sf indexer is never out of range.
                        if (index != -1 && index < sf.NbOfStandardFeatures)
                        {
                            sf[index] = programSession.GetFeatureValueCommandIdForFeatureName(platform, featureName,
                                featureValueName, program.UnifiedEnvironmentId);
                        }
                    }

                    // Tinnitus features in the JSON do not enable TSG when the checker says the
                    // device lacks the tinnitus manager.
                    if (TSGEnabled && !checker.IsTinnitusManagerSupported())
                    {
                        Logger.Trace("TSGEnabled overruled as tinnitus manager is not supported");
                        TSGEnabled = false;
                    }

                    program.TSGEnabled = TSGEnabled;
                }

                // Default and current features get the same object, so a change through one shows
                // through the other.
                program.DefaultStandardFeatures = sf;
                program.StandardFeatures = sf;
            }
            // Frees the query result; it is skipped on the early return above when there were no
            // rows.
            programSession.CleanupQueryResult();
        }

        public override void DetachHearingInstrumentFromHIPlatform(bool forget)
        {
            Logger.Trace("DetachHearingInstrumentFromHIPlatform Side: {0}", _hearingInstrument.Side);
        }
    }
}
