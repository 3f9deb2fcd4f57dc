/*
 * Binds a HearingInstrument model to a connected IHIPlatform device and keeps the two in step.
 * AttachHearingInstrumentToHIPlatform builds the property tree root, subscribes to device and
 * model events, and then runs Connected. Connected reads properties and compares cached and fresh
 * values to choose between a full fitting read and a short program refresh, then reads accessories
 * and marks the instrument Connected. After that, model changes are piped to the device, device
 * notifications are piped to the model, and an AvailableProgramsVersion change rebuilds the stream
 * sources. Many reads first write a device-side selector (program name selector, proximity pairing
 * offset) and then read a property that depends on it, and two AsyncLocks guard some of these
 * sequences. The model also calls back here for gain data, challenges, device history, ADL and
 * remote fine tuning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Accessory;
using CyveZo.App.BLE;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.Device;
using CyveZo.App.HI.Fit;
using CyveZo.App.HI.GN;
using Gn = CyveZo.App.HI.GN;
using CyveZo.App.Model.Accessories;
using CyveZo.App.Model.Helpers;
using CyveZo.App.Model.Tracing;
using CyveZo.App.Tracing;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.App.Model
{
    /// <summary>
    /// The class is not partial, so _hearingInstrument and _hiPlatform come from the base class;
    /// AttachHearingInstrumentToHIPlatform sets both along with root, and most members assume that
    /// call has already run.
    /// </summary>
    internal class HIPlatformFastBinding : HIPlatformBindingBase
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformFastBinding>();

        /// <summary>
        /// Serializes ReadAccessories in Connected; its proximity-pairing reads first write a
        /// shared offset and then read the table entry that offset selects.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();

        /// <summary>
        /// Serializes the program-selector sequences in ReadAndHandlePrograms (Dooku2 and later)
        /// and UpdateStreamSources. Both move the device's single program name selector and then
        /// read properties that depend on it.
        /// </summary>
        private readonly AsyncLock _updateProgramLock = new AsyncLock();

        /// <summary>
        /// Form factors whose device name is only brand and form factor; any other form factor gets
        /// a two-character power code appended in ReadHearingInstrumentInformation.
        /// </summary>
        private readonly List<FormFactor> _defaultDeviceNameFormFactors = 
            new List<FormFactor> { FormFactor.BTE, FormFactor.ITE, FormFactor.ITC, FormFactor.CIC, FormFactor.FSBTE, FormFactor.RIC, FormFactor.RIC_3312LL, FormFactor.RIW, FormFactor.StreamerPro, FormFactor.CreoUK1, FormFactor.CreoUK2 };

        /// <summary>
        /// True while HiDeviceOnRSSIReceived is subscribed to the device, so the handler is added
        /// and removed only once however often the subscriber count changes.
        /// </summary>
        private bool rssiListenerAtached;

        /// <summary>
        /// Property tree for the current platform, created in AttachHearingInstrumentToHIPlatform;
        /// Lookup and LookupProperty read cached values from it, so it must be set before any read
        /// method runs.
        /// </summary>
        private IPlatformHolder root;

        /// <summary>
        /// RFT properties fetched on the first remote fine tuning call and reused by later calls on
        /// this binding.
        /// </summary>
        private GNRFTCertificate rftCertificateProperty;

        private GNRFTWrite rftWriteProperty;

        private GNRFTNotify rftNotifyProperty;
        
        /// <summary>
        /// Result flags and event for the certificate stage of remote fine tuning; the
        /// property-changed handlers set the flags and then signal the event the writer waits on.
        /// </summary>
        private bool writeRFTCertificateSucceeded;
        private bool writeRFTCertificateTimedOut;
        private ManualResetEvent writeRFTCertificateMRE = new ManualResetEvent(false);

        /// <summary>
        /// Same pattern for the fitting block stage, where only an RFT notify counts as success.
        /// </summary>
        private bool writeRFTFittingBlockSucceeded;
        private ManualResetEvent writeRFTFittingBlockMRE = new ManualResetEvent(false);

        /// <summary>
        /// Fills HearingInstrumentInfo from root's cached values and a few direct gets, branching
        /// on interface type. The enum is compared as ordered, so each threshold also covers every
        /// later type. Called from ReadAndHandlePrograms on a full read; for FM and later it ends
        /// by validating the product and may throw DiscoveryAbortedProductInformationException.
        /// </summary>
        internal async Task ReadHearingInstrumentInformation()
        {
            // info is the existing object; it is edited in place and assigned back at the end.
            var info = _hearingInstrument.Info;
            if (_hiPlatform.InterfaceType >= HIInterfaceType.BLE)
            {
                // Fitting data comes from the cached FitFittingData value; a missing root or
                // property leaves FittingData null.
                _hearingInstrument.FittingData =
                    root?.LookupProperty(typeof(FitFittingData))?.CachedValue;
            }

            if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku2)
            {
                // Tap settings come from the cached GNAccelerometerTapConfig. The Available flags
                // say whether the device allows changing each setting, and the Enabled flags give
                // its current state.
                var accelerometerTapConfigProperty = root.Lookup<GNAccelerometerTapConfig>();

                _hearingInstrument.AnswerCallsTapFeatureAvailable = accelerometerTapConfigProperty.AllowChangingCallConfiguration;
                _hearingInstrument.ChangeProgramTapFeatureAvailable = accelerometerTapConfigProperty.AllowChangingProgramConfiguration;
                _hearingInstrument.ChangeProgramTapFeatureEnabled = accelerometerTapConfigProperty.IsChangeProgramEnabled;
                _hearingInstrument.AnswerCallsTapFeatureEnabled = accelerometerTapConfigProperty.IsCallEnabled;
            }

            if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku)
            {
                // HIID and Bluetooth address are fetched through _hiPlatform.Get. Device ID and
                // private label ID are decoded with BitConverter from the first four and two bytes
                // of their cached values.
                DeviceHIID hiid = await _hiPlatform.Get<DeviceHIID>();
                info.HIID = hiid.Data;
                DeviceBTAddress btaddress = await _hiPlatform.Get<DeviceBTAddress>();
                info.BluetoothAddress = btaddress.GetBTAddress();
                info.DeviceId = BitConverter.ToUInt32(root.LookupProperty(typeof(Gn.GNDevInfoDeviceID)).CachedValue, 0);
                info.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(Gn.GNDevInfoPrivateLabelID)).CachedValue, 0);
            }

            // These string and network-address fields are set for every interface type, so each
            // cached value must already be present in root.
            info.SerialNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoSerialNumber)).CachedValue);
            info.ModelNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoModelNumber)).CachedValue);
            info.FirmwareRevision = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoFWRevision)).CachedValue);
            info.OwnId = StringProperty.GetNetworkAddressFromBytes(root.LookupProperty(typeof(Gn.GNOwnID)).CachedValue);
            info.OtherId = StringProperty.GetNetworkAddressFromBytes(root.LookupProperty(typeof(Gn.GNOtherID)).CachedValue);
            info.HIInterfaceType = _hiPlatform.InterfaceType;

            var name = string.Empty;
            if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku)
            {
                // Byte 0 of the brand ID property gives the brand and byte 1 minus one gives the
                // device configuration. A byte 1 of zero wraps to 255 through the byte cast.
                var brandId = root.LookupProperty(typeof(Gn.GNDevInfoBrandID)).CachedValue[0];
                var formFactor = (byte)(root.LookupProperty(typeof(Gn.GNDevInfoBrandID)).CachedValue[1] - 1);
                var brand = default(Brand);

                // Values the enums do not define leave default(Brand) and
                // default(DeviceConfiguration), so unknown IDs still produce a name instead of
                // throwing.
                if (Enum.IsDefined(typeof(Brand), brandId))
                {
                    brand = (Brand)Enum.ToObject(typeof(Brand), brandId);
                }

                var deviceConfig = default(DeviceConfiguration);
                if (Enum.IsDefined(typeof(DeviceConfiguration), formFactor))
                {
                    deviceConfig = (DeviceConfiguration)Enum.ToObject(typeof(DeviceConfiguration), formFactor);
                }

                // CalibrationPowerlevel carries the device configuration; the identifier's
                // FormFactor then decides which naming rule applies below.
                var bleIdentifierForDeviceName =
                    new BleIdentifier((int)info.DeviceId, brand) { CalibrationPowerlevel = deviceConfig };

                // Build the default device name as <Brand> <Formfactor>
                name = bleIdentifierForDeviceName.ToDeviceNameWithBrandInfo();

                if (_defaultDeviceNameFormFactors.Contains(bleIdentifierForDeviceName.FormFactor))
                {
                    // Apply default device name
                    info.DeviceName = name;
                }
                else
                {
                    // A second identifier carrying only the configuration is rendered with
                    // ToDeviceName, and its last two characters become the power code. That name
                    // needs at least two characters or Substring throws.
                    var bleIdentifier = new BleIdentifier { CalibrationPowerlevel = deviceConfig }.ToDeviceName();

                    var powerGainCode = bleIdentifier.Substring(bleIdentifier.Length - 2);

                    // Combine default device name with Power Code as <Brand> <Formfactor><Power Code>
                    info.DeviceName = name + powerGainCode;
                }
            }
            else if (_hiPlatform.InterfaceType >= HIInterfaceType.FM)
            {
                // FM-range devices below Dooku: firmware revision and product ID are read from the
                // device in one batch, and the trimmed product ID string becomes the device name.
                DevInfoFWRevision firmware = await _hiPlatform.Get<DevInfoFWRevision>();
                Gn.GNDevInfoProductID deviceInfoProductIDProperty = await _hiPlatform.Get<Gn.GNDevInfoProductID>();
                await _hiPlatform.Read(new IHIProperty[] { firmware, deviceInfoProductIDProperty });

                // FirmwareRevision here replaces the string decoded above with GetFirmwareRevision
                // of the freshly read property; PrivateLabelId and ModelNumber are decoded again
                // from root.
                info.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(Gn.GNDevInfoPrivateLabelID)).CachedValue, 0);
                info.FirmwareRevision = firmware.GetFirmwareRevision();
                info.ModelNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoModelNumber)).CachedValue);
                name = deviceInfoProductIDProperty.GetDevInfoProductID();
                info.DeviceName = name.Trim();
            }

            _hearingInstrument.Info = info;

            // Product validation only runs from FM upward; earlier interface types are accepted
            // without a check.
            if (_hiPlatform.InterfaceType >= HIInterfaceType.FM)
            {
                this.CheckHearingInstrumentInformation(info);
            }
        }

        /// <summary>
        /// Throws instead of returning false so the exception passes the catch filters in Connected
        /// and AttachHearingInstrumentToHIPlatform, which log every other exception but let this
        /// one out.
        /// </summary>
        private void CheckHearingInstrumentInformation(HearingInstrumentInfo info)
        {
            var detector = new HearingInstrumentCheckerBase { HearingInstrumentInfo = info };
            if (detector.IsHearingInstrumentSupported() == false)
            {
                throw new DiscoveryAbortedProductInformationException(DiscoveryAbortReason.ProductInformation, info);
            }
        }

        /// <summary>
        /// Streamer types are always read. BTB and remote control pairing are read when all is true
        /// or when the model does not yet show them paired, so within this method a paired flag is
        /// only re-checked on a full read.
        /// </summary>
        internal async Task ReadAccessories(bool all)
        {
            await this.ReadStreamerTypes(all);

            if (all || !_hearingInstrument.IsBTBPaired)
            {
                await this.ReadBTBPaired();
            }

            if (all || !_hearingInstrument.IsRemoteControlPaired)
            {
                await this.ReadRemoteControlPaired();
            }
        }

        /// <summary>
        /// Connected uses this only on the short path, because the full path already assigns
        /// standard features through SetPrograms. Features are assigned by index for each position
        /// below both the flag count and the returned array length; the flag values themselves are
        /// not checked.
        /// </summary>
        internal async Task ReadStandardFeatures()
        { 
            if (_hiPlatform.InterfaceType >= HIInterfaceType.Tonnerre)
            {
                GNFittedPrograms fittedProgramsProperty =
                    root.Lookup<GNFittedPrograms>();
                GNAllStdFeatures allStandardFeatures =
                    root.Lookup<GNAllStdFeatures>();
                {
                    var fittedProgramsFlag = fittedProgramsProperty.GetFittedPrograms();
                   
                    // Only the standard features are read from the device; the fitted programs bit
                    // vector comes from root's cached value.
                    await allStandardFeatures.Read();

                    var standardFeatures = allStandardFeatures.GetAllStdFeatures();
                    // For example, 8 flags and a 6-entry array assign programs 0 to 5 only.
                    for (int i = 0; i < fittedProgramsFlag.FlagCount; ++i)
                    {
                        if (i < standardFeatures.Length)
                        {
                            (_hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program).StandardFeatures =
                                new StandardFeatures(standardFeatures[i]);
                        }
                    }
                }
            }           
        }

        /// <summary>
        /// For each of the three streamer slots, the proximity pairing offset is written and the
        /// table entry at that offset is read back. offset starts at StreamerA and advances once
        /// per slot, so the slots map to StreamerA and the next two enum values, in order.
        /// </summary>
        internal async Task ReadStreamerTypes(bool all)
        {
            GNProximityPairingOffset proximityOffset =
                await _hiPlatform.Get<GNProximityPairingOffset>();
            GNProximityPairingTable proximityTable =
                await _hiPlatform.Get<GNProximityPairingTable>();
            var offset = HIProximityPairingOffset.StreamerA;
            foreach (var index in new[] { ProgramIndex.StreamerA, ProgramIndex.StreamerB, ProgramIndex.StreamerC })
            {
                Program program = _hearingInstrument.GetProgramForIndex(index) as Program;
                
                // On a full read the type is reset first, so a slot that is unavailable or returns
                // an unknown type ends up as NoAccessory instead of keeping its old type.
                if (all)
                {
                    program.AccessoryType = ProgramAccessoryType.NoAccessory;
                }
                // Unavailable slots skip the device read but still advance offset below, which
                // keeps later slots aligned.
                if (program.IsAvailable == true)
                {
                    // The offset write must finish before the table read, since the table returns
                    // the entry the offset selects.
                    await proximityOffset.SetProximityPairingTableOffset((byte)offset);
                    await proximityTable.Read();

                    var accessoryType = proximityTable.GetAccessoryType();
                    // Unknown accessory codes leave Category and AccessoryType unchanged.
                    if (Enum.IsDefined(typeof(ProgramAccessoryType), accessoryType))
                    {
                        program.Category = ProgramCategory.DeviceStreamer;
                        program.AccessoryType = (ProgramAccessoryType)accessoryType;
                    }
                }

                offset++;
            }
        }

        /// <summary>
        /// Sets IsBTBPaired from the accessory type stored at the BTB offset of the proximity
        /// pairing table.
        /// </summary>
        internal async Task ReadBTBPaired()
        {
            _hearingInstrument.IsBTBPaired = await this.ReadRCOrBTB(HIProximityPairingOffset.BTB);
        }

        /// <summary>
        /// Sets IsRemoteControlPaired from the accessory type stored at the RemoteControl offset.
        /// </summary>
        internal async Task ReadRemoteControlPaired()
        {
            _hearingInstrument.IsRemoteControlPaired =
                await this.ReadRCOrBTB(HIProximityPairingOffset.RemoteControl);
        }

        /// <summary>
        /// Selects the table entry for type, reads it, and returns true only if the stored
        /// accessory matches the requested kind: stereo or mono BTB for the BTB offset, or one of
        /// the two remote control types for the RemoteControl offset. A BTB found at the
        /// RemoteControl offset, an undefined code or any other type returns false.
        /// </summary>
        internal async Task<bool> ReadRCOrBTB(HIProximityPairingOffset type)
        {
            GNProximityPairingOffset proximityOffset =
                await _hiPlatform.Get<GNProximityPairingOffset>();
            GNProximityPairingTable proximityTable =
                await _hiPlatform.Get<GNProximityPairingTable>();

            await proximityOffset.SetProximityPairingTableOffset((byte)type);
            await proximityTable.Read();

            var accessoryType = proximityTable.GetAccessoryType();
            if (Enum.IsDefined(typeof(HIProximityPairingAccessoryType), accessoryType))
            {
                switch ((HIProximityPairingAccessoryType)accessoryType)
                {
                    case HIProximityPairingAccessoryType.BTBStereo:
                    case HIProximityPairingAccessoryType.BTBMono:
                        return HIProximityPairingOffset.BTB == type;

                    case HIProximityPairingAccessoryType.RemoteControl12Keys:
                    case HIProximityPairingAccessoryType.RemoteControlFDDualMicPresets:
                        return type == HIProximityPairingOffset.RemoteControl;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a raw category to ProgramCategory. Any value the enum does not define becomes
        /// NoDevice rather than an undefined enum value.
        /// </summary>
        private static ProgramCategory ToCategory(int category)
        {
            if (Enum.IsDefined(typeof(ProgramCategory), category))
            {
                return (ProgramCategory)category;
            }

            return ProgramCategory.NoDevice;
        }

        /// <summary>
        /// Reads program data and reports ConnectingProgress over the remaining fraction pct, so
        /// progress runs from 1 - pct up to 1. For example, with all false, pct 0.5 and eight
        /// flags, each finished index adds 0.5/8, giving 0.75 after four. all selects a full read
        /// (device info, algorithm status, datalog, names with categories, standard features);
        /// otherwise only names and, while Satisfy is active, its progress are refreshed.
        /// </summary>
        internal async Task ReadAndHandlePrograms(bool all, float pct)
        {
            var total = pct;

            if (all)
            {
                // Device info is read first because it may throw
                // DiscoveryAbortedProductInformationException, which aborts the connect before any
                // program data is touched.
                await this.ReadHearingInstrumentInformation();
            }

            // These are root's cached property objects; Connected's ReadProperties has already
            // read most values, and only some are re-read below.
            var fittingId = root.Lookup<GNLastFittedID>();
            var fittedProgramsProperty = root.Lookup<GNFittedPrograms>();
            var allStandardFeatures = root.Lookup<GNAllStdFeatures>();
            {
                var fittedProgramsFlag = fittedProgramsProperty.GetFittedPrograms();
                var datalogArea = root.Lookup<GNReadDatalogAreaResult>();

                var remoteCtrl = root.Lookup<GNRemoteCtrl>();
                var environment = root.Lookup<GNProgramEnvironmentID>();
                var criticalAlgoStatus = root.Lookup<GNCriticalAlgoStatus>();

                if (all)
                {
                    // The first half of pct covers this batch read; total grows by that half
                    // afterwards, so the per-program loop below reports from the new base.
                    var first = pct / 2;
                    await _hiPlatform.Read(new IHIProperty[] { criticalAlgoStatus, datalogArea }, (p, c, t) =>
                    {
                        _hearingInstrument.ConnectingProgress = (1 - total) + ((first * c) / t);
                    });

                    _hearingInstrument.LastFittedId = fittingId.GetLastFittedID();

                    // Only Dooku itself reads the gain handler flag from the device; every other
                    // interface type reports gain info as enabled.
                    if (_hiPlatform.InterfaceType == HIInterfaceType.Dooku)
                    {
                        _hearingInstrument.GainInfoEnabled = criticalAlgoStatus.GetIPhoneGainHandlerEnabled(0);
                    }
                    else
                    {
                        _hearingInstrument.GainInfoEnabled = true;
                    }

                    // Satisfy is read only below Satie. From Satie on it is forced off and
                    // progress is set to 0x7FFF, the same value used when the datalog result is
                    // missing.
                    if (_hiPlatform.InterfaceType < HIInterfaceType.Satie)
                    {
                        _hearingInstrument.SatisfyActivated = criticalAlgoStatus.GetSatisfyEnabled(0);
                        _hearingInstrument.SatisfyProgress = datalogArea?.GetSatisfyProgressLocal() ?? (ushort)0x7FFF;
                    }
                    else
                    {
                        _hearingInstrument.SatisfyActivated = false;
                        _hearingInstrument.SatisfyProgress = 0x7FFF;
                    }

                    _hearingInstrument.IsRFTEnabled = remoteCtrl?.GetRFTEnabled() ?? false;
                    _hearingInstrument.IsRFUEnabled = remoteCtrl?.GetRFUEnabled() ?? false;

                    total += first;
                }
                else if (_hearingInstrument.SatisfyActivated)
                {
                    // Short path: only the datalog is re-read while Satisfy is active, and a
                    // progress at or above 0x7FFF switches Satisfy off, so later connects skip
                    // this read.
                    await _hiPlatform.Read(new[] { datalogArea });
                    _hearingInstrument.SatisfyProgress = datalogArea?.GetSatisfyProgressLocal() ?? (ushort)0x7FFF;
                    if (_hearingInstrument.SatisfyProgress >= 0x7FFF)
                    {
                        _hearingInstrument.SatisfyActivated = false;
                    }
                }

                // Before Dooku2 the fitted programs and environment IDs are applied up front; from
                // Dooku2 on, fitted programs are applied after the loop together with available
                // programs.
                if (_hiPlatform.InterfaceType < HIInterfaceType.Dooku2)
                {
                    SetupFittedPrograms(all, fittedProgramsFlag, environment);
                }

                StandardFeaturesBLE[] stdFeatures = null;
                // Standard features are used only for interfaces after FM and only on a full read;
                // null makes SetPrograms skip them.
                if (_hiPlatform.InterfaceType > HIInterfaceType.FM)
                {
                    stdFeatures = all ? allStandardFeatures.GetAllStdFeatures() : null;
                }

                int completed = 0;

                // Created fresh on each call. Entries for unfitted indexes keep the enum's default
                // value, and from Dooku2 on the array replaces the model's array after the loop.
                var categoryArray = new ProgramCategory[fittedProgramsFlag.FlagCount];

                if (all)
                {
                    // A full read replaces the category array and the stream source collection
                    // with new, empty ones.
                    _hearingInstrument.ProgramCategoryArray = new ProgramCategory[fittedProgramsFlag.FlagCount];
                    _hearingInstrument.StreamSources = new System.Collections.ObjectModel.ObservableCollection<Model.Accessories.StreamSource>();
                }

                if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku2)
                {
                    // From Dooku2 on, HandleStreamPrograms rebuilds the sources in the loop, so
                    // existing entries are cleared first.
                    _hearingInstrument.StreamSources.Clear();
                }

                for (var index = 0; index < fittedProgramsFlag.FlagCount; ++index)
                {
                    if (_hiPlatform.InterfaceType < HIInterfaceType.Dooku2)
                    {
                        // Indexes with no ProgramIndex value are skipped, but they still count
                        // toward progress.
                        if (Enum.IsDefined(typeof(ProgramIndex), index))
                        {
                            await SetPrograms(fittedProgramsFlag, all, index, stdFeatures);
                        }
                    }
                    else
                    {
                        if (fittedProgramsFlag[index])
                        {
                            // Holding _updateProgramLock keeps the selector write, category read
                            // and name read together, so UpdateStreamSources cannot move the
                            // selector in between.
                            using (await _updateProgramLock.LockAsync())
                            {
                                // Selecting the index first makes GetProgramCategory and the reads
                                // in SetProgramsAndStreamSources refer to this program.
                                await this.SetSelectedProgramNameIndex(index);
                                categoryArray[index] = await this.GetProgramCategory();
                                await SetProgramsAndStreamSources(fittedProgramsFlag, all, index, stdFeatures, categoryArray[index]);
                            }
                        }
                    }

                    completed += 1;
                    // Progress is the base 1 - total plus total scaled by the finished indexes, so
                    // it reaches 1 at the last index whether or not total grew above.
                    _hearingInstrument.ConnectingProgress = (1 - total) + ((total * completed) / fittedProgramsFlag.FlagCount);
                }

                if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku2)
                {
                    // After the loop, the collected categories, the freshly read available
                    // programs and the fitted flags are applied to the model, in that order.
                    _hearingInstrument.ProgramCategoryArray = categoryArray;
                    BitVector availablePrograms = await this.GetAvailablePrograms();
                    _hearingInstrument.ApplyAvailablePrograms(availablePrograms);
                    _hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, onlyUpdateMissing: false);
                }
            }
        }

        /// <summary>
        /// Writes the program index to the device's program name selector; later name, category and
        /// stream property reads refer to the selected program.
        /// </summary>
        private async Task SetSelectedProgramNameIndex(int index)
        {
            GNProgramNameSelector programNameSelector =
              root.Lookup<GNProgramNameSelector>();

            await programNameSelector.SetProgramNameSelector((byte)index);
        }

        /// <summary>
        /// Reads GNProgramCategory for whichever program the selector currently points to, so
        /// callers must select the index first.
        /// </summary>
        private async Task<ProgramCategory> GetProgramCategory()
        {
            var category = root.Lookup<GNProgramCategory>();
            await _hiPlatform.Read(new IHIProperty[] { category });

            return ToCategory(category.GetProgramCategory());
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so indexes 0 to 3 always go to SetPrograms, as does
        /// any index whose category is NoDevice or DeviceAudioInput. Any other category at index 4
        /// or above is a stream program; for example, index 7 with a streamer category goes to
        /// HandleStreamPrograms as available.
        /// </summary>
        private async Task SetProgramsAndStreamSources(BitVector fittedFlags, bool all, int index, StandardFeaturesBLE[] standardFeatures, ProgramCategory programCategory)
        {
            if (index >= 0 && index < 4 || programCategory == ProgramCategory.NoDevice || programCategory == ProgramCategory.DeviceAudioInput)
            {
                await SetPrograms(fittedFlags, all, index, standardFeatures);
            }
            else
            {
                await HandleStreamPrograms(index, programCategory, true);
            }
        }

        /// <summary>
        /// Builds a StreamSource for the program currently selected on the device and stores it in
        /// the model. It sets the program's category, reads name, bonded serial number, bonded
        /// address and auto-streaming in one batch, and adds the proximity accessory type when the
        /// category maps to a pairing offset. isAvailable is copied as given; the caller decides
        /// it.
        /// </summary>
        private async Task HandleStreamPrograms(int index, ProgramCategory category, bool isAvailable)
        {
            var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)index) as Program;
            if (program != null)
            {
                program.Category = category;
            }

            var automaticStreaming = root.Lookup<GNAutomaticStreaming>();
            var bondedSerialNumber = root.Lookup<GNBondedSerialNumber>();
            var bondedBluetoothAddress = root.Lookup<GNBondedBTAddress>();
            var programName = root.Lookup<GNProgramName>();

            var proximityOffset = await _hiPlatform.Get<GNProximityPairingOffset>() as GNProximityPairingOffset;
            var proximityTable = await _hiPlatform.Get<GNProximityPairingTable>() as GNProximityPairingTable;

            await _hiPlatform.Read(new IHIProperty[] { programName, bondedSerialNumber, bondedBluetoothAddress, automaticStreaming });

            // The serial is kept here to match an existing source below.
            var serial = bondedSerialNumber.GetBondedBtSerialNumber();

            var streamSource = new StreamSource
            {
                Category = category,
                BondedSerialNumber = bondedSerialNumber.GetBondedBtSerialNumber(),
                BluetoothAddress = bondedBluetoothAddress.GetBondedBtAddress(),
                ProgramSlot = index,
                IsAutoStreamEnabled = automaticStreaming.GetGNAutomaticStreaming(),
                IsAvailable = isAvailable,
                Name = programName.GetProgramName()
            };

            // Categories that convert to HIProximityPairingOffset.None or below skip the table
            // read and leave ProximityAccessoryCategory unset.
            var pairingOffset =
                ProgramCategoryToPairingOffsetConverter.GetProximityPairingOffset(category);

            if (pairingOffset > HIProximityPairingOffset.None)
            {
                await proximityOffset.SetProximityPairingTableOffset((byte)pairingOffset);
                await proximityTable.Read();

                var accessoryType = proximityTable.GetAccessoryType();
                if (Enum.IsDefined(typeof(ProgramAccessoryType), accessoryType))
                {
                    streamSource.ProximityAccessoryCategory = (ProgramAccessoryType)accessoryType;
                }
            }

            //Getting streamsource by comparing both the source serial number and category.
            //The TV.SN is same as StreamerA.SN in Fedora(BTB DualSource Mode), we are unable to consider StreamSource Category directly 
            var existingStreamSource = _hearingInstrument.StreamSources.FirstOrDefault(
                x => x.BondedSerialNumber.SequenceEqual(serial) && x.Category == category);

            // A matching entry is replaced at the same position, so list order is kept; otherwise
            // the source is added through AddStreamingSource.
            if (existingStreamSource != null)
            {
                int streamSourceIndex = _hearingInstrument.StreamSources.IndexOf(existingStreamSource);
                _hearingInstrument.StreamSources[streamSourceIndex] = streamSource;
            }
            else
            {
                _hearingInstrument.AddStreamingSource(streamSource);
            }
        }

        /// <summary>
        /// Updates the Program at index. For a fitted index it selects the program and reads its
        /// name, and on a full read also its category, then applies name, category, input mode,
        /// environment ID and TSG flag from cached per-index values. Standard features are applied
        /// whenever an array is passed that covers index, fitted or not, and default and current
        /// features are set to the same object.
        /// </summary>
        private async Task SetPrograms(BitVector fittedFlags, bool all, int index, StandardFeaturesBLE[] standardFeatures)
        {
            var programNameSelector = root.Lookup<GNProgramNameSelector>();
            var programName = root.Lookup<GNProgramName>();
            var category = root.Lookup<GNProgramCategory>();
            var inputMode = root.Lookup<GNInputMode>();
            var environment = root.Lookup<GNProgramEnvironmentID>();
            var criticalAlgoStatus = root.Lookup<GNCriticalAlgoStatus>();
            var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)index) as Program;

            if (fittedFlags[index])
            {
                // The selector write must come before the read so that GNProgramName and
                // GNProgramCategory describe this index.
                await programNameSelector.SetProgramNameSelector((byte)index);
                if (all)
                {
                    await _hiPlatform.Read(new IHIProperty[] { programName, category });
                }
                else
                {
                    await _hiPlatform.Read(new IHIProperty[] { programName });
                }

                program.SetFittedName(programName.GetProgramName());
                if (all)
                {
                    program.Category = ToCategory(category.GetProgramCategory());
                    program.InputMode = (ProgramInputMode)inputMode.GetInputMode((byte)index);
                    // Length 1 applies the environment ID of this single index only.
                    ApplyNativeEnvironmentId(fittedFlags, environment, index, 1);
                    program.TSGEnabled = criticalAlgoStatus.GetTSGEnabled((byte)index);

                    logger.Trace("{0} : {1} ({2}) [{3}]", index, programName.GetProgramName(),
                                                           category.GetProgramCategory(),
                                                           environment.GetProgramEnvironmentID((byte)index));
                }
                else
                {
                    logger.Trace("{0} : {1}", index, programName.GetProgramName());
                }
            }

            // Standard Features
            if (standardFeatures != null && index < standardFeatures.Length)
            {
                program.DefaultStandardFeatures = new StandardFeatures(standardFeatures[index]);
                program.StandardFeatures = program.DefaultStandardFeatures;
            }
        }

        /// <summary>
        /// On a full read, fitted programs are applied completely and environment IDs are set for
        /// every index; after that, every call runs a second apply with onlyUpdateMissing true.
        /// </summary>
        private void SetupFittedPrograms(bool all, BitVector fittedProgramsFlag, GNProgramEnvironmentID environment)
        {
            if (all)
            {
                _hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, onlyUpdateMissing: false);
                ApplyNativeEnvironmentId(fittedProgramsFlag, environment, 0, fittedProgramsFlag.FlagCount);
            }

            _hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, onlyUpdateMissing: true);
        }

        /// <summary>
        /// Reads the given properties in one batch, passing progress through, and then pipes each
        /// one into the model; nothing reaches the model until the whole batch has been read.
        /// </summary>
        public async Task ReadProperties(IHIProperty[] toRead, HIProgressReading progress)
        {
            await _hiPlatform.Read(toRead, progress);

            foreach (var property in toRead)
            {
                HIPlatformPiping.PipeToModelInstrument(root, property, _hearingInstrument);
            }
        }

        /// <summary>
        /// Main connect sequence, run after attach and on each DataReady. It snapshots the cached
        /// program version, fitted programs, last fitted ID and firmware revision, reads the
        /// properties that need reading, and compares. A changed last fitted ID or firmware, a
        /// model LastFittedId that differs from the device, or all triggers a full fitting read;
        /// otherwise a changed program version or fitted set triggers a short program read.
        /// Progress covers 0 to 0.5 in the first read, 0.5 to 0.75 for fitting properties, and the
        /// rest in ReadAndHandlePrograms.
        /// </summary>
        public async Task Connected(bool all = false)
        {
            try
            {
                // Batch updating is switched on here and switched off in finally, so it ends even
                // when a step throws.
                NotifyPropertyChangedBase.BeginUpdating();
                _hearingInstrument.IsBatchUpdating = true;

                var stamp = DateTime.Now;

                //A non inverted CIC with no gain bond HI does not send device name quickly when does not have accessory attached. So, read whenever name is null.
                if (_hiPlatform.Device.Name == null)
                {
                    var name = await _hiPlatform.Get<GenAccDeviceName>();
                    await _hiPlatform.Read(new IHIProperty[] { name });
                    _hearingInstrument.Name = name.GetDeviceName();
                }
                else
                {
                    _hearingInstrument.Name = _hiPlatform.Device.Name;
                }

                // Receiver-in-ear support is inferred from whether GNRieDetectData exists in root,
                // not from its value.
                _hearingInstrument.IsReceiverInEarSupported = root.Lookup<Gn.GNRieDetectData>() != null;

                var availableProgramsVersion = root.LookupProperty(typeof(GNAvailableProgramsVersion));
                var fittedPrograms = root.LookupProperty(typeof(Gn.GNFittedPrograms));
                var lastFittingID = root.LookupProperty(typeof(Gn.GNLastFittedID));
                var firmwareRW = root.LookupProperty(typeof(DevInfoFWRevision));

                // These snapshots are taken before any read; a value of the wrong length counts as
                // 0 or as an empty string.
                var cachedAvailableProgramVersion = availableProgramsVersion?.CachedValue?.Length == 4 ? BitConverter.ToUInt32(availableProgramsVersion.CachedValue, 0) : 0;
                var cachedFittedPrograms = fittedPrograms?.CachedValue?.Length == 4 ? BitConverter.ToUInt32(fittedPrograms.CachedValue, 0) : 0;
                var cachedLastFittedId = lastFittingID?.CachedValue?.Length == 8 ? BitConverter.ToInt64(lastFittingID.CachedValue, 0) : 0;
                var cachedFirmwareRevision = firmwareRW?.CachedValue?.Length > 0 ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue) : "";

                _hearingInstrument.State = HearingInstrumentState.Connecting;
                _hearingInstrument.ConnectingProgress = 0f;

                // The first read takes readable properties except OnlyOnRequest ones, limited to
                // those with no cached value or with strategy None.
                await this.ReadProperties(this.root.Map((p, e) => e.Readable && p.Strategy != HICachedPropertyStrategy.OnlyOnRequest && (p.CachedValue == null || p.Strategy == HICachedPropertyStrategy.None)).ToArray(), (p, c, t) =>
                 {
                     _hearingInstrument.ConnectingProgress = 0.5f * c / t;
                 });

                var fullAccessoryRead = false;
                var shouldApplyStandardFeatures = true;

                // Firmware counts as changed only when a revision was cached before and differs
                // from the value after the read; a first connect without cached firmware is not a
                // change.
                var firmwareChanged = cachedFirmwareRevision != "" && cachedFirmwareRevision != (firmwareRW?.CachedValue?.Length > 0 ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue) : "");

                var currentLastFittedID = lastFittingID?.CachedValue?.Length == 8 ? BitConverter.ToInt64(lastFittingID.CachedValue, 0) : 0;
                // AttachHearingInstrumentToHIPlatform sets LastFittedId to ulong.MaxValue for a
                // new device, so the second condition also leads here in that case.
                if (cachedLastFittedId != currentLastFittedID || _hearingInstrument.LastFittedId != (ulong)currentLastFittedID || all || firmwareChanged)
                {
                    logger.Trace("Lastfitted ID Changed reading all fitting properties");
                    // The full path sets standard features itself through ReadAndHandlePrograms,
                    // so ReadStandardFeatures is skipped later.
                    shouldApplyStandardFeatures = false;

                    // Fitting-strategy properties are re-read; after a firmware change,
                    // Firmware-strategy properties are added to the same read.
                    MapMethod method = (p, e) => e.Readable && p.Strategy == HICachedPropertyStrategy.Fitting;
                    if (firmwareChanged)
                        method = (p, e) => e.Readable && (p.Strategy == HICachedPropertyStrategy.Fitting || p.Strategy == HICachedPropertyStrategy.Firmware);

                    await this.ReadProperties(this.root.Map(method).ToArray(), (p, c, t) =>
                    {
                        _hearingInstrument.ConnectingProgress = 0.5f + 0.25f * c / t;
                    });

                    await ReadPatientConsentData();
                    // pct 0.25 lets the program read cover the last quarter of the progress range.
                    await this.ReadAndHandlePrograms(true, 0.25f);
                    fullAccessoryRead = true;

                    // The model's LastFittedId is updated only after the full read completes, so a
                    // failure earlier leaves the mismatch in place.
                    _hearingInstrument.LastFittedId = (ulong)currentLastFittedID;
                }
                else
                {
                    var cached = (int)cachedAvailableProgramVersion;
                    // Current values are decoded the same way as the snapshots, so the comparison
                    // is like for like.
                    var current = (int)(availableProgramsVersion?.CachedValue?.Length == 4 ? BitConverter.ToUInt32(availableProgramsVersion.CachedValue, 0) : 0);
                    var cachedFitting = cachedFittedPrograms;
                    var currentFitting = fittedPrograms?.CachedValue?.Length == 4 ? BitConverter.ToUInt32(fittedPrograms.CachedValue, 0) : 0;

                    // Only a change in the available programs version or in the fitted programs
                    // bitmask triggers the partial read; otherwise programs are left as they are.
                    if (cached != current || cachedFitting != currentFitting)
                    {
                        await this.ReadAndHandlePrograms(false, 0.5f);
                    }
                }

                logger.Trace("Timing took {0}ms", DateTime.Now.Subtract(stamp).TotalMilliseconds);

                _hearingInstrument.ConnectingProgress = 1;
                // State becomes Connected before standard features, accessories and feature
                // support are read.
                _hearingInstrument.State = HearingInstrumentState.Connected;

                if (shouldApplyStandardFeatures)
                    await this.ReadStandardFeatures();

                // Accessory reads are serialized on _asyncLock; after fitting changes a full read
                // is used, so stored pairing flags are checked again.
                using (await _asyncLock.LockAsync())
                {
                    await this.ReadAccessories(fullAccessoryRead);
                }

                // Store runs after all device reads above, so it receives root with this connect's
                // values in place.
                await HIPropertyGroupFactory.Store(root);
                await _hearingInstrument.ReadSupportedFeatures();

                if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku2)
                {
                    await ReadCurrentStreamer();
                }

                // Removing before adding keeps a single subscription across repeated Connected
                // calls.
                _hearingInstrument.PropertyChanged -= this.Instrument_PropertyChanged;
                _hearingInstrument.PropertyChanged += this.Instrument_PropertyChanged;
            }
            catch (Exception exception) when (!(exception is DiscoveryAbortedProductInformationException))
            {
                // Any other exception is only logged; the filter excludes
                // DiscoveryAbortedProductInformationException, which propagates after finally has
                // run.
                logger.Error("Caught unknown exception {0}", exception);
            }
            finally
            {
                NotifyPropertyChangedBase.EndUpdating();
                _hearingInstrument.IsBatchUpdating = false;
                (_hearingInstrument.Owner.Owner as HearingModel).TriggerSystemCompleted();
                // The owner checks alignment after the system-completed trigger, whether the
                // connect succeeded or failed.
                _hearingInstrument.Owner.CheckAlignment();
            }
        }

        /// <summary>
        /// Reads word recognition and audiogram data in one batch and stores them concatenated,
        /// word recognition first; with 3 and 5 bytes the result has 8 bytes and the audiograms
        /// start at offset 3. If either is null, the model's PatientConsentData keeps its previous
        /// value.
        /// </summary>
        private async Task ReadPatientConsentData()
        {
            var wordRecognitionHandle = await _hiPlatform.Get<GNWordRecognition>() as GNWordRecognition;
            var audiogramsHandle = await _hiPlatform.Get<GNAudiograms>() as GNAudiograms;
            await _hiPlatform.Read(new IHIProperty[] { wordRecognitionHandle, audiogramsHandle });

            if (wordRecognitionHandle?.Data != null && audiogramsHandle?.Data != null)
            {
                var newData = new byte[wordRecognitionHandle.Data.Length + audiogramsHandle.Data.Length];
                Buffer.BlockCopy(wordRecognitionHandle.Data, 0, newData, 0, wordRecognitionHandle.Data.Length);
                Buffer.BlockCopy(audiogramsHandle.Data, 0, newData, wordRecognitionHandle.Data.Length, audiogramsHandle.Data.Length);
                _hearingInstrument.PatientConsentData = newData;
            }
        }

        /// <summary>
        /// Builds the advertisement package from the model and from root's cached values. Every
        /// referenced cached value must exist, the serial number needs ten bytes, and
        /// GNDevInfoOptions needs at least two.
        /// </summary>
        public override HIAdvertisementPackage CreateHearingInstrumentBLEAdvertisementPackage()
        {
            // The brand/receiver byte is computed once and its upper nibble is reused as
            // DeviceReceiverConfig; a config of 0x27 gives 2.
            var branRecConfig = CreateBranRecConfig();

            HIAdvertisementPackage package = new HIAdvertisementPackage
            {
                LastFittedId = _hearingInstrument.LastFittedId.ExtractTimestampFromLastFittedID(),
                CompleteLocalName = _hiPlatform.Device.Name,
                Serialnumber = ConvertSerialNoFromAscii2Hex(root.LookupProperty(typeof(DevInfoSerialNumber)).CachedValue),
                IsLeftSide = _hearingInstrument.Side == HearingInstrumentSide.Left,
                ProductId = _hearingInstrument.Info.DeviceId,
                Brand = (byte)_hearingInstrument.Info.ProductInfo.Brand,
                OwnNetworkId = NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof(Gn.GNOwnID)).CachedValue),
                OtherNetworkId = NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof(Gn.GNOtherID)).CachedValue),
                ConfigVersion = HearingInstrumentInfo.ConvertFirmwareToConfigVersion(_hearingInstrument.Info.FirmwareRevision),
                FirmwareVersion = HearingInstrumentInfo.GetFirmwareVersion(_hearingInstrument.Info.FirmwareRevision),
                DeviceOptions = BitConverter.ToUInt16(root.LookupProperty(typeof(Gn.GNDevInfoOptions)).CachedValue, 0),
                BranRecConfig = branRecConfig,
                DeviceReceiverConfig = (byte)((branRecConfig >> 4) & 0x0F),
                HardwarePlatform = GetHardwarePlatformLiteral(),
                RieDetectData = _hearingInstrument.ReceiverInEar
            };
            return package;
        }

        /// <summary>
        /// Reads GNCurrentActiveStreamProgram from the device; this method does not use the value.
        /// </summary>
        private async Task ReadCurrentStreamer()
        {
            var currentActiveStreamProgram = root.Lookup<GNCurrentActiveStreamProgram>();
            await _hiPlatform.Read(new IHIProperty[] { currentActiveStreamProgram });
        }

        /// <summary>
        /// Checks the model flags in the order P6, D1, at least Dooku2 and returns the first match;
        /// if none is set it throws NotImplementedException, which makes package creation fail.
        /// </summary>
        private string GetHardwarePlatformLiteral()
        {
            if (_hearingInstrument.Info.IsP6)
                return "C4.5";
            if (_hearingInstrument.Info.IsD1)
                return "C5.0";
            if (_hearingInstrument.Info.IsAtLeastDooku2)
                return "C6.0";

            throw new NotImplementedException();
        }

        /// <summary>
        /// Packs byte 1 of the brand ID property into the upper nibble, the low three bits of byte
        /// 0 into bits 1 to 3, and the side into bit 0. For example, bytes 0x03 and 0x02 give 0x20
        /// | 0x06 = 0x26, and a right-side device sets bit 0 for 0x27. Bits of byte 1 above its low
        /// nibble are lost in the final byte cast.
        /// </summary>
        public byte CreateBranRecConfig()
        {
            var btaPropertyValue = root.LookupProperty(typeof(Gn.GNDevInfoBrandID)).CachedValue;
            var brandAndConfigBits = (byte)btaPropertyValue[1] << 4 | ((byte)btaPropertyValue[0] & 0x07) << 1;
            var sideBit = _hearingInstrument.Side == HearingInstrumentSide.Left ? 0 : 1;
            return (byte)(brandAndConfigBits | sideBit);
        }

        /// <summary>
        /// Packs the first ten ASCII digits into five bytes, two digits per byte with the first
        /// digit in the low nibble, so the digits 1 and 2 become 1 | 2 &lt;&lt; 4 = 0x21. serialNo
        /// must hold at least ten bytes; non-digit characters give values outside 0 to 9 that spill
        /// into other bits.
        /// </summary>
        private static byte[] ConvertSerialNoFromAscii2Hex(byte[] serialNo)
        {
            var index = 0;
            var toReturn = new byte[5];
            do
            {
                var left = serialNo[index * 2] - '0';
                var right = serialNo[index * 2 + 1] - '0';
                toReturn[index] = (byte)(left | (right << 4));
                ++index;
            }
            while (index < toReturn.Length);

            return toReturn;
        }

        /// <summary>
        /// For each defined and fitted program index in the range, maps the index to an environment
        /// ID slot and stores the result as NativeEnvironmentId. Indexes 0 to 4 keep their own
        /// slot, 5 maps to 4, 6 to 8 map to 5, and 9 and above map to 6; for example, program 7
        /// reads slot 5.
        /// </summary>
        private void ApplyNativeEnvironmentId(BitVector fittedProgramsFlag, GNProgramEnvironmentID environment, int startIndex, int length)
        {
            for (int i = startIndex; i < startIndex + length; ++i)
            {
                if (Enum.IsDefined(typeof(ProgramIndex), i))
                {
                    var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                    if (fittedProgramsFlag[i])
                    {
                        int index = i;

                        if (i == 5)
                        {
                            index = 4;
                        }
                        else if (i >= 6 && index <= 8)
                        {
                            index = 5;
                        }
                        else if (i >= 9)
                        {
                            index = 6;
                        }

                        program.NativeEnvironmentId = environment.GetProgramEnvironmentID((byte)index);
                    }
                }
            }
        }

        /// <summary>
        /// Binds the model to a platform: it detects a different device by UUID, builds root,
        /// resets and re-adds event handlers, syncs RSSI and bond state once, registers device
        /// change listeners and then runs Connected.
        /// </summary>
        public override async Task AttachHearingInstrumentToHIPlatform(IHearingInstrument iinstrument, IHIPlatform iplatform, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null)
        {
            try
            {
                _hearingInstrument = iinstrument as HearingInstrument;

                // A different UUID means a different device, so LastFittedId is set to
                // ulong.MaxValue to force the full read path in Connected.
                if (_hearingInstrument.UUID != iplatform.Device.UUID.ToString())
                {
                    _hearingInstrument.LastFittedId = ulong.MaxValue;
                }

                // all must be computed before the UUID is overwritten on the next line.
                var all = _hearingInstrument.UUID != iplatform.Device.UUID.ToString();
                _hearingInstrument.UUID = iplatform.Device.UUID.ToString();

                _hiPlatform = iplatform;

                // root must exist before listeners are added and before Connected reads from it.
                root = await HIPropertyGroupFactory.GetForPlatform(_hiPlatform, _hearingInstrument);

                // Handlers are removed before being added so repeated attaches do not subscribe
                // twice; the removal uses the _hiPlatform just assigned.
                RemoveHearingInstrumentListeners();

                _hiPlatform.OnConnectionStateChanged += this.HiPlatform_OnConnectionStateChanged;
                _hiPlatform.Device.OnDeviceBondStateChanged += this.HiDeviceOnBondStateChanged;

                _hearingInstrument.RSSISubscriberCountChanged += this.HearingInstrumentRSSISubscriberCountChanged;
                _hearingInstrument.OnGetAllGainDataArrayAsync += HearingInstrumentOnGetAllGainDataArrayAsync;
                _hearingInstrument.OnGetADLInfoAsync += HearingInstrumentOnGetADLInfoAsync;
                _hearingInstrument.OnGetChallengeResponseAsync += HearingInstrumentOnGetChallengeResponseAsync;
                _hearingInstrument.OnGetDeviceHistoryRecordAsync += HearingInstrumentOnGetDeviceHistoryRecordAsync;
                _hearingInstrument.OnApplyRemoteFineTuningPackageAsync += HearingInstrumentOnApplyRemoteFineTuningPackageAsync;

                // Calling both handlers directly applies the current subscriber count and bond
                // state without waiting for an event.
                this.HearingInstrumentRSSISubscriberCountChanged(_hearingInstrument, EventArgs.Empty);
                this.HiDeviceOnBondStateChanged(_hiPlatform.Device);

                // Change listeners cover notifying properties and every GNGainData property, and
                // forward device changes to HI_OnPropertyChanged.
                await _hiPlatform.AddChangeListeners(this.root.Map(((p, e) => e.Notifying || (e as GNGainData) != null)).ToArray(), this.HI_OnPropertyChanged);

                _hearingInstrument.State = HearingInstrumentState.Connecting;
                await this.Connected(all);
            }
            catch (Exception exception) when (!(exception is DiscoveryAbortedProductInformationException))
            {
                logger.Error("Caught unknown exception {0}", exception);
            }
        }

        /// <summary>
        /// Unsubscribes the connection, bond-state and model callback handlers; it uses the current
        /// _hiPlatform and _hearingInstrument, so both must be set.
        /// </summary>
        private void RemoveHearingInstrumentListeners()
        {
            this._hiPlatform.OnConnectionStateChanged -= this.HiPlatform_OnConnectionStateChanged;
            this._hiPlatform.Device.OnDeviceBondStateChanged -= this.HiDeviceOnBondStateChanged;

            _hearingInstrument.OnGetAllGainDataArrayAsync -= HearingInstrumentOnGetAllGainDataArrayAsync;
            _hearingInstrument.OnGetADLInfoAsync -= HearingInstrumentOnGetADLInfoAsync;
            _hearingInstrument.OnGetChallengeResponseAsync -= HearingInstrumentOnGetChallengeResponseAsync;
            _hearingInstrument.OnGetDeviceHistoryRecordAsync -= HearingInstrumentOnGetDeviceHistoryRecordAsync;
            _hearingInstrument.OnApplyRemoteFineTuningPackageAsync -= HearingInstrumentOnApplyRemoteFineTuningPackageAsync;
        }

        /// <summary>
        /// Removes the handlers and sets the model state: NotUsed when forgetting, otherwise
        /// Paired.
        /// </summary>
        public override void DetachHearingInstrumentFromHIPlatform(bool forget)
        {
            RemoveHearingInstrumentListeners();
            _hearingInstrument.PropertyChanged -= this.Instrument_PropertyChanged;
            if (forget)
            {
                // in case of bonloss, but platform is still in connected state we must prevent transistion
                _hearingInstrument.State = HearingInstrumentState.NotUsed;
                return;
            }

            _hearingInstrument.State = HearingInstrumentState.Paired;
        }

        /// <summary>
        /// A certificate property change during the certificate write ends the wait without marking
        /// success, so the write is reported as failed but not as timed out.
        /// </summary>
        private void RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Certificate (during Write RFT Certificate)", _hearingInstrument.Side);

            writeRFTCertificateTimedOut = false;
            writeRFTCertificateMRE.Set();
        }

        /// <summary>
        /// An RFT notify during the certificate write marks it as succeeded and ends the wait.
        /// </summary>
        private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Certificate)", _hearingInstrument.Side);

            writeRFTCertificateSucceeded = true;
            writeRFTCertificateTimedOut = false;
            writeRFTCertificateMRE.Set();
        }

        /// <summary>
        /// An RFT notify during the fitting block write marks it as succeeded and ends the wait.
        /// </summary>
        private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock(IHIProperty property)
        {
            logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Fitting Block)", _hearingInstrument.Side);
            writeRFTFittingBlockSucceeded = true;
            writeRFTFittingBlockMRE.Set();
        }

        private ManualResetEvent waitForHIDisconnectedMRE;

        /// <summary>
        /// Created on first use, reused afterwards, and reset before each wait.
        /// </summary>
        private ManualResetEvent WaitForHIDisconnectedMRE {
            get {
                if (waitForHIDisconnectedMRE == null)
                {
                    waitForHIDisconnectedMRE = new ManualResetEvent(false);
                }
                return waitForHIDisconnectedMRE;
            }
        }

        /// <summary>
        /// Signals when the model's State changes to anything but Connected, which the RFT flow
        /// takes as the instrument having restarted.
        /// </summary>
        private void HearingInstrumentOnPropertyChangedWaitForHIDisconnected(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => _hearingInstrument.State) &&
                _hearingInstrument.State != HearingInstrumentState.Connected)
            {
                WaitForHIDisconnectedMRE.Set();
            }
        }

        /// <summary>
        /// Attaches the RSSI handler when the first subscriber appears and detaches it when the
        /// count drops to zero; the flag keeps the handler from being added twice.
        /// </summary>
        private void HearingInstrumentRSSISubscriberCountChanged(object sender, EventArgs e)
        {
            if (!rssiListenerAtached && _hearingInstrument.RSSISubscriberCount > 0)
            {
                rssiListenerAtached = true;
                _hiPlatform.Device.OnRSSIReceived += HiDeviceOnRSSIReceived;
            }
            else if (rssiListenerAtached && _hearingInstrument.RSSISubscriberCount == 0)
            {
                _hiPlatform.Device.OnRSSIReceived -= HiDeviceOnRSSIReceived;
                rssiListenerAtached = false;
            }
        }

        /// <summary>
        /// The RSSI value is truncated to an int before it is applied.
        /// </summary>
        private void HiDeviceOnRSSIReceived(IBLEDevice device, float rssiValue)
        {
            ApplyHearingInstrumentRSSI((int)rssiValue);
        }

        /// <summary>
        /// Any device bond state other than Bonded maps to Unbonded.
        /// </summary>
        private void HiDeviceOnBondStateChanged(IBLEDevice device)
        {
            if (_hiPlatform.Device.BondedState == BLEBondState.Bonded)
            {
                _hearingInstrument.LinkLayerBondState = HILLBondState.Bonded;
            }
            else
            {
                _hearingInstrument.LinkLayerBondState = HILLBondState.Unbonded;
            }
        }

        /// <summary>
        /// Reads all gain data through GNAllGainData; like the other model callbacks below, it logs
        /// any exception and returns a fallback (null here), so callers must handle null.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetAllGainDataArrayAsync()
        {
            try
            {
                var prop = await _hiPlatform.Get<GNAllGainData>();
                return await prop.Read();
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error getting all gain data array");
                return null;
            }
        }

        /// <summary>
        /// Passes the challenge to GNCloudLogin and returns its response, or null on error.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetChallengeResponseAsync(byte[] challenge)
        {
            try
            {
                var hiBusinessCenterLogin = await _hiPlatform.Get<GNCloudLogin>();

                return await hiBusinessCenterLogin.Challenge(challenge);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error getting HI Challenge");
                return null;
            }
        }

        /// <summary>
        /// Passes the challenge to GNDHR and returns the device history record, or null on error.
        /// </summary>
        private async Task<byte[]> HearingInstrumentOnGetDeviceHistoryRecordAsync(byte[] challenge)
        {
            try
            {
                var cloudDHRData = await _hiPlatform.Get<GNDHR>();
                
                return await cloudDHRData.GetDHR(challenge);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error getting DHR");
                return null;
            }
        }

        /// <summary>
        /// Returns the timestamp and data read from GNReadADL, or ADLInfo.Default() on error.
        /// </summary>
        private async Task<ADLInfo> HearingInstrumentOnGetADLInfoAsync()
        {
            logger.Trace("HIPlatformBinding({0}) GetADLInfoAsync", _hearingInstrument.Side);

            try
            {
                var adlData = await _hiPlatform.Get<GNReadADL>();
                await adlData.Read();

                return new ADLInfo(adlData.Timestamp, adlData.Data);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Error getting ADL");
                return ADLInfo.Default();
            }
        }

        /// <summary>
        /// Runs remote fine tuning in stages. It validates the authentication package against this
        /// instrument's HIID and Bluetooth address, writes the certificate and waits up to 30 s for
        /// a response, sends the encrypted fitting block in MTU-sized chunks, waits up to 30 s for
        /// the final notify, then writes two zero bytes and waits up to 30 s for the instrument to
        /// leave Connected. Progress runs from 0 to 1, with 0.1 to 0.9 spread over the block.
        /// </summary>
        private async Task HearingInstrumentOnApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null, CancellationToken? token = null)
        {
            logger.Trace("HIPlatformBinding({0}) ApplyRemoteFineTuningPackageAsync RFTInitialAuthenticationPackage: {1} EncryptedFittingBlock: {2}", _hearingInstrument.Side, rftInitialAuthenticationPackage, encryptedFittingBlock);
            progressObserver?.Report(0.0);
            // The three RFT properties are fetched again while any of them is still null; once all
            // are obtained, later calls reuse them. If one cannot be obtained, the method returns
            // after reporting 0.05.
            if (rftCertificateProperty == null || rftWriteProperty == null || rftNotifyProperty == null)
            {
                rftCertificateProperty = await _hiPlatform.Get<GNRFTCertificate>();
                rftWriteProperty = await _hiPlatform.Get<GNRFTWrite>();
                rftNotifyProperty = await _hiPlatform.Get<GNRFTNotify>();
            }
            progressObserver?.Report(0.05);

            if (rftCertificateProperty != null && rftWriteProperty != null && rftNotifyProperty != null)
            {
                RFTInitialAuthentication rftInitialAuthentication = null;

                try
                {
                    // A parse failure is only logged; the null check below turns it into an
                    // ArgumentException.
                    rftInitialAuthentication = new RFTInitialAuthentication(rftInitialAuthenticationPackage);
                }
                catch (Exception e)
                {
                    logger.Warn(e, "HIPlatformBinding HearingInstrumentOnApplyRemoteFineTuningPackageAsync exception");
                }

                if (rftInitialAuthentication == null ||
                    rftInitialAuthentication.HIID == null ||
                    rftInitialAuthentication.HiRFTAuthenticationDataLength == 0 ||
                    rftInitialAuthentication.HiRFTAuthenticationData == null)
                {
                    throw new ArgumentException("rftInitialAuthenticationPackage has wrong length or contains invalid data");
                }

                // Both the Bluetooth address and the HIID, compared byte by byte, must match the
                // values read into Info; otherwise the package is rejected before anything is
                // written.
                if (rftInitialAuthentication.BtAddress != _hearingInstrument.Info.BluetoothAddress ||
                    !CompareByteArrays(rftInitialAuthentication.HIID, _hearingInstrument.Info.HIID))
                {
                    throw new ArgumentException("rftInitialAuthenticationPackage is not intended for this hearing instrument");
                }
                
                // Handlers are attached before the write so a fast response is not missed.
                rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
                rftCertificateProperty.OnPropertyChanged += RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;

                // The flags start as not succeeded and timed out, and either handler clears the
                // timed-out flag, so after the wait the flags tell success, failure and timeout
                // apart.
                writeRFTCertificateSucceeded = false;
                writeRFTCertificateTimedOut = true;
                writeRFTCertificateMRE.Reset();

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft certificate", _hearingInstrument.Side);
                await rftCertificateProperty.Write(rftInitialAuthentication.HiRFTAuthenticationData);

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Awaiting write rft certificate response");
                // Blocks a pool thread for up to 30 seconds until a handler signals the event.
                await Task.Run(() => writeRFTCertificateMRE.WaitOne(TimeSpan.FromSeconds(30)), token ?? CancellationToken.None);

                if (!writeRFTCertificateTimedOut)
                {
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Received write rft certificate response", _hearingInstrument.Side);
                }

                progressObserver?.Report(0.1);

                // The certificate-stage handlers are removed before the fitting block stage, so a
                // later notify is not counted twice.
                rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
                rftCertificateProperty.OnPropertyChanged -= RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;

                if (!writeRFTCertificateSucceeded)
                {
                    if (writeRFTCertificateTimedOut)
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed (timeout)", _hearingInstrument.Side);
                    }
                    else
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed", _hearingInstrument.Side);
                    }
                    throw new RFTCertificateException("Writing RFT certificate failed");
                }

                token?.ThrowIfCancellationRequested();

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate succeeded", _hearingInstrument.Side);

                // The fitting-block handler is attached before the first chunk is sent.
                rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;
                writeRFTFittingBlockSucceeded = false;
                writeRFTFittingBlockMRE.Reset();

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft fitting block", _hearingInstrument.Side);

                // 176 is both the requested MTU and the chunk size used when no device is present.
                uint mtuSize = 176;

                if (_hiPlatform?.Device != null)
                {
                    var size = await _hiPlatform.Device.RequestMTU(mtuSize);

                    mtuSize = size - 3; //Subtract 3 bytes for header overhead
                }

                // Each chunk holds at most mtuSize bytes, and the last may be shorter. With a
                // negotiated MTU of 185, chunks are 182 bytes, so a 500-byte block goes out as
                // 182, 182 and 136 bytes. An empty block sends nothing and goes straight to the
                // wait.
                int position = 0;
                while (position < encryptedFittingBlock.Length)
                {
                    token?.ThrowIfCancellationRequested();

                    int packageSize = Math.Min((int)mtuSize, encryptedFittingBlock.Length - position);
                    var package = new byte[packageSize];
                    Array.Copy(encryptedFittingBlock, position, package, 0, packageSize);
                    position += packageSize;

                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Number of rft fitting block bytes written so far: {1}" + position, _hearingInstrument.Side, position);
                    await rftWriteProperty.Write(package);

                    // After the first 182 of 500 bytes, progress is 0.1 + 0.8 * 0.364, about 0.39.
                    progressObserver?.Report(0.1 + 0.8 * (position / (double)encryptedFittingBlock.Length));
                }

                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block completed", _hearingInstrument.Side);

                token?.ThrowIfCancellationRequested();

                // Waits up to 30 seconds for the final RFT notify; only that notify sets the
                // success flag.
                await Task.Run(() => writeRFTFittingBlockMRE.WaitOne(TimeSpan.FromSeconds(30)), token ?? CancellationToken.None);

                rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;

                if (!writeRFTFittingBlockSucceeded)
                {
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block failed", _hearingInstrument.Side);
                    throw new RFTFittingBlockException("Writing RFT fitting block failed (write operation timed out)");
                }
                
                logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block succeeded", _hearingInstrument.Side);

                progressObserver?.Report(0.95);

                // The reboot write may fail as the link drops, so a BLEDeviceException here is
                // logged and not treated as an error.
                try
                {
                    logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Rebooting hearing instrument", _hearingInstrument.Side);
                    await rftWriteProperty.Write(new byte[2] { 0, 0 }); //Reset and begin to upgrade HI->Software flash (assuming 0 is the correct state, as this is the fittingblocks end state)
                }
                catch (BLEDeviceException e)
                {
                    logger.Warn(e, "HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Hearing instrument rebooted: " + e.Message);
                }

                if (_hearingInstrument.State == HearingInstrumentState.Connected) // Check that hearing instrument has actually been disconnected (indicating a in-mem restart/upgrade)
                {
                    // The handler is attached and the event reset before waiting, and the handler
                    // is removed afterwards, so a state change during the wait is caught.
                    _hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIDisconnected;
                    WaitForHIDisconnectedMRE.Reset();
                    await Task.Run(() => WaitForHIDisconnectedMRE.WaitOne(30000), token ?? CancellationToken.None);
                    _hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIDisconnected;


                    // If the instrument is still Connected after 30 seconds, no restart was seen,
                    // and this is reported as RFTRebootHIException.
                    if (_hearingInstrument.State == HearingInstrumentState.Connected)
                    {
                        logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Reboot HI failed", _hearingInstrument.Side);
                        throw new RFTRebootHIException("Timeout while waiting for hearing instrument to start up after reboot");
                    }
                }

                token?.ThrowIfCancellationRequested();

                progressObserver?.Report(1.0);
            }
        }

        /// <summary>
        /// Compares element by element: two nulls are equal, a single null is not, and arrays of
        /// different lengths are unequal.
        /// </summary>
        private static bool CompareByteArrays(byte[] ba1, byte[] ba2)
        {
            if (ba1 == null || ba2 == null)
            {
                return ba1 == null && ba2 == null;
            }

            if (ba1.Length != ba2.Length)
            {
                return false;
            }

            for (int i = 0; i < ba1.Length; i++)
            {
                if (ba1[i] != ba2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pipes each model property change to the device, and on an AvailableProgramsVersion
        /// change for Dooku2 and later rebuilds the stream sources under _updateProgramLock.
        /// Nothing awaits this async void handler, so exceptions from the update are caught and
        /// logged here.
        /// </summary>
        private async void Instrument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HIPlatformPiping.PipeToPhysicalInstrument(_hiPlatform, _hearingInstrument, e.PropertyName);

            try
            {
                if (e.PropertyName == nameof(IHearingInstrument.AvailableProgramsVersion))
                {
                    if (_hiPlatform.InterfaceType >= HIInterfaceType.Dooku2)
                    {
                        logger.Trace("Before Updating {0} StreamSources", _hearingInstrument.Side);

                        using (await _updateProgramLock.LockAsync())
                        {
                            await UpdateStreamSources();

                            logger.Trace("After Updating {0} StreamSources", _hearingInstrument.Side);
                            _hearingInstrument.RaiseAllStreamSourcesUpdated();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Trace("Unable to update {0} StreamSource for device {1} due to {2}", _hearingInstrument.Side, _hiPlatform.Device.UUID, exception);
                
                logger.Trace("After Updating {0} StreamSources with exception", _hearingInstrument.Side);
            }
        }

        /// <summary>
        /// Re-reads the fitted and available program bitmasks. It sets categories from the fitted
        /// set to collect fitted streaming presets, then sets them again from the available set,
        /// applies available programs and collects available streaming presets. Each fitted
        /// streaming preset becomes a stream source marked available if its index is also in the
        /// available list; with 6 and 7 fitted and only 7 available, source 6 is unavailable and 7
        /// is available.
        /// </summary>
        private async Task UpdateStreamSources()
        {
            var fittedProgramsBitVector = await GetFittedPrograms();
            var availableProgramsBitVector = await GetAvailablePrograms();

            await UpdateCategoryForAvailableAudioSources(fittedProgramsBitVector);

            // ToList fixes which programs are in the set now, before the second category update
            // changes categories.
            var fittedStreamingPresets =
                _hearingInstrument.AllPrograms.Where(
                    availableProgram => availableProgram.Category != ProgramCategory.NoDevice && availableProgram.Category != ProgramCategory.DeviceAudioInput).ToList();

            await UpdateCategoryForAvailableAudioSources(availableProgramsBitVector);
            _hearingInstrument.ApplyAvailablePrograms(availableProgramsBitVector);

            var availableStreamingPresets =
               _hearingInstrument.AllPrograms.Where(
                   availableProgram => availableProgram.Category != ProgramCategory.NoDevice && availableProgram.Category != ProgramCategory.DeviceAudioInput).ToList();

            // Sources are cleared and rebuilt, and the selector write before each
            // HandleStreamPrograms makes its reads refer to that preset.
            _hearingInstrument.StreamSources.Clear();
            foreach (var fittedStreamingPreset in fittedStreamingPresets)
            {
                await SetSelectedProgramNameIndex((int)fittedStreamingPreset.Index);
                bool isAvailable =
                    availableStreamingPresets.Any(
                        availableStreamingPreset => availableStreamingPreset.Index == fittedStreamingPreset.Index);

                await HandleStreamPrograms((int)fittedStreamingPreset.Index, fittedStreamingPreset.Category, isAvailable);
            }

            logger.Debug("Updating {0} StreamSources. Number of sources available: {1}", _hearingInstrument.Side, _hearingInstrument.StreamSources.Count);
        }

        /// <summary>
        /// Reads the available programs bitmask from the device and returns it.
        /// </summary>
        private async Task<BitVector> GetAvailablePrograms()
        {
            var availablePrograms = root.Lookup<GNAvailablePrograms>();
            await _hiPlatform.Read(new IHIProperty[] { availablePrograms });

            return availablePrograms.GetAvailablePrograms();
        }

        /// <summary>
        /// Reads the fitted programs bitmask from the device and returns it.
        /// </summary>
        private async Task<BitVector> GetFittedPrograms()
        {
            var fittedPrograms = root.Lookup<GNFittedPrograms>();
            await _hiPlatform.Read(new IHIProperty[] { fittedPrograms });

            return fittedPrograms.GetFittedPrograms();
        }

        /// <summary>
        /// Starts at index 6, so lower programs keep their categories. Unset indexes become
        /// NoDevice without a device read; set indexes are selected with SetProgramIndexSelector
        /// and their category is read. Each result is also stored in ProgramCategoryArray, which
        /// must have at least FlagCount entries, and the model is notified once after the loop.
        /// </summary>
        private async Task UpdateCategoryForAvailableAudioSources(BitVector newProgramsBitVector)
        {
            for (var index = 6; index < newProgramsBitVector.FlagCount; ++index)
            {
                var program = _hearingInstrument.AllPrograms[index] as Program;

                if (!newProgramsBitVector[index])
                {
                    program.Category = ProgramCategory.NoDevice;
                    logger.Trace("Reset {2} Program Category for ProgramIndex {0} to {1}", index, program.Category, _hearingInstrument.Side);
                }
                else
                {
                    var programNameSelector = root.Lookup<GNProgramNameSelector>();
                    await programNameSelector.SetProgramIndexSelector((byte)index);

                    var category = root.Lookup<GNProgramCategory>();
                    await category.ReadProgramCategory();

                    var cat = ToCategory(category.GetProgramCategory());
                    program.Category = cat;
                    logger.Trace("Update {2} Program Category for ProgramIndex {0} to {1}", index, program.Category, _hearingInstrument.Side);
                }

                _hearingInstrument.ProgramCategoryArray[index] = program.Category;
            }

            _hearingInstrument.ProgramCategoryArrayUpdated();
        }

        /// <summary>
        /// Device property notifications registered during attach are piped into the model.
        /// </summary>
        private void HI_OnPropertyChanged(IHIProperty property)
        {
            HIPlatformPiping.PipeToModelInstrument(root, property, _hearingInstrument);
        }

        /// <summary>
        /// DataReady starts Connected(false) without awaiting it. Starting or Started sets
        /// Connecting and Stopped sets Paired; both unsubscribe Instrument_PropertyChanged, so
        /// model changes are not sent to the device until Connected subscribes again. Other states
        /// are ignored.
        /// </summary>
        private void HiPlatform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
        {
            try
            {
                logger.Trace("State {0} for {1}", state, platform.Device.UUID);
                if (state == HIPlatformConnectionState.DataReady)
                {
                    Connected(false).FireAndForgetSafeAsync(); //Fire and forget
                }
                else if (state == HIPlatformConnectionState.Starting || state == HIPlatformConnectionState.Started)
                {
                    _hearingInstrument.State = HearingInstrumentState.Connecting;
                    _hearingInstrument.PropertyChanged -= this.Instrument_PropertyChanged;
                }
                else if (state == HIPlatformConnectionState.Stopped)
                {
                    _hearingInstrument.State = HearingInstrumentState.Paired;
                    _hearingInstrument.PropertyChanged -= this.Instrument_PropertyChanged;
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "HiPlatform_OnConnectionStateChanged");
            }
        }
    }
}
