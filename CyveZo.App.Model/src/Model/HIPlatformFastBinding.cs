// CyveZo.App.Model.HIPlatformFastBinding

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using BLE.HI;
using Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;
using Persistence;
using BLE.HI.GN;
using BLE.HI.Fit;

namespace Model
{
	/// <summary>
	/// Binds a HearingInstrument model object to a BLE hearing-instrument platform. Attaching
	/// subscribes to connection, bond, RSSI and property-change events, then runs Connected, which
	/// reads device properties into a cached property tree (root) and pipes them into the model.
	/// Connected compares the last fitted ID, firmware revision and fitted-programs bits cached
	/// before the read with the fresh values, then chooses a full fitting read, a program-only
	/// re-read, or neither. Once connected, model changes are piped to the device and device
	/// notifications into the model. The class also serves instrument requests, including applying
	/// a remote fine-tuning package in three notification-gated phases.
	/// </summary>
	internal class HIPlatformFastBinding : HIPlatformBindingBase
	{
		private static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<HIPlatformFastBinding>();

		/// <summary>
		/// True while HiDeviceOnRSSIReceived is subscribed to the device's RSSI event, so the
		/// handler is added once when the first subscriber appears and removed when the count drops
		/// to zero.
		/// </summary>
		private bool rssiListenerAtached;

		/// <summary>
		/// Serializes ReadAccessories across Connected runs, which are started both by attaching
		/// and by each Connected connection-state change.
		/// </summary>
		private readonly Common.AsyncLock _asyncLock = new Common.AsyncLock();

		/// <summary>
		/// Cached property tree for the current platform, obtained from HIPropertyGroupFactory on
		/// attach; most values here are decoded from its CachedValue bytes rather than read from
		/// the device.
		/// </summary>
		private IPlatformHolder root;

		/// <summary>
		/// The three RFT properties are fetched from the platform the first time a fine-tuning
		/// package is applied and reused afterwards.
		/// </summary>
		private GNRFTCertificate rftCertificateProperty;

		private GNRFTWrite rftWriteProperty;

		private GNRFTNotify rftNotifyProperty;

		/// <summary>
		/// Held while a program's name selector and name are written, so two SetProgramName calls
		/// cannot interleave their selector and name writes.
		/// </summary>
		private Nito.AsyncEx.AsyncLock programlock = new Nito.AsyncEx.AsyncLock();

		/// <summary>
		/// Signalled by either certificate-phase handler; the two flags below record which one
		/// fired.
		/// </summary>
		private ManualResetEvent writeRFTCertificateMRE = new ManualResetEvent(false);

		/// <summary>
		/// Set only by the notify handler during the certificate phase.
		/// </summary>
		private bool writeRFTCertificateSucceeded;

		/// <summary>
		/// Set to true before the certificate write and cleared by either handler, so it is still
		/// true after the wait only when no notification arrived.
		/// </summary>
		private bool writeRFTCertificateTimedOut;

		/// <summary>
		/// Signalled when the RFT notify property changes after the fitting block has been
		/// streamed; writeRFTFittingBlockSucceeded records it.
		/// </summary>
		private ManualResetEvent writeRFTFittingBlockMRE = new ManualResetEvent(false);

		private bool writeRFTFittingBlockSucceeded;

		/// <summary>
		/// Created lazily by WaitForHIDisconnectedMRE.
		/// </summary>
		private ManualResetEvent waitForHIDisconnectedMRE;

		internal async Task ReadHearingInstrumentInformation()
		{
			// Fills fields of the instrument's current Info and stores it back at the end; which
			// fields are read depends on how high the platform's numeric interface type is.
			HearingInstrumentInfo info = hearingInstrument.Info;
			if ((int)hiPlatform.InterfaceType >= 6)
			{
				// For interface type 6 and above, fitting data is copied from the cache, and stays
				// null if root or the lookup yields nothing.
				hearingInstrument.FittingData = root?.LookupProperty(typeof(FitFittingData))?.CachedValue;
			}
			if ((int)hiPlatform.InterfaceType >= 4)
			{
				// For interface type 4 and above, HIID and Bluetooth address come from the
				// platform, while device and private label IDs are decoded from the first four and
				// two cached bytes.
				DeviceHIID deviceHIID = await hiPlatform.Get<DeviceHIID>();
				info.HIID = deviceHIID.Data;
				DeviceBTAddress deviceBTAddress = await hiPlatform.Get<DeviceBTAddress>();
				info.BluetoothAddress = deviceBTAddress.GetBTAddress();
				info.DeviceId = BitConverter.ToUInt32(root.LookupProperty(typeof(GNDevInfoDeviceID)).CachedValue, 0);
				info.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(GNDevInfoPrivateLabelID)).CachedValue, 0);
			}
			// These five values come from cache for every interface type; the type 1 to 3 branch
			// below overwrites firmware revision and model number after an explicit read.
			info.SerialNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoSerialNumber)).CachedValue);
			info.ModelNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoModelNumber)).CachedValue);
			info.FirmwareRevision = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoFWRevision)).CachedValue);
			info.OwnId = StringProperty.GetNetworkAddressFromBytes(root.LookupProperty(typeof(GNOwnID)).CachedValue);
			info.OtherId = StringProperty.GetNetworkAddressFromBytes(root.LookupProperty(typeof(GNOtherID)).CachedValue);
			string deviceName = "";
			if ((int)hiPlatform.InterfaceType >= 4)
			{
				// Both IDs come from the GNDevInfoBrandID bytes: byte 0 is the brand and byte 1
				// the device configuration. Values not defined in the enums fall back to their
				// default.
				byte brandId = root.LookupProperty(typeof(GNDevInfoBrandID)).CachedValue[0];
				byte deviceConfigurationId = root.LookupProperty(typeof(GNDevInfoBrandID)).CachedValue[1];
				CyveZo.XPlatform.BleIdentifier.Brand brand = default(CyveZo.XPlatform.BleIdentifier.Brand);
				if (Enum.IsDefined(typeof(CyveZo.XPlatform.BleIdentifier.Brand), brandId))
				{
					brand = (CyveZo.XPlatform.BleIdentifier.Brand)Enum.ToObject(typeof(CyveZo.XPlatform.BleIdentifier.Brand), brandId);
				}
				DeviceConfiguration deviceConfiguration = default(DeviceConfiguration);
				if (Enum.IsDefined(typeof(DeviceConfiguration), deviceConfigurationId))
				{
					deviceConfiguration = (DeviceConfiguration)Enum.ToObject(typeof(DeviceConfiguration), deviceConfigurationId);
				}
				CyveZo.XPlatform.BleIdentifier.BleIdentifier bleIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier((int)info.DeviceId, brand)
				{
					CalibrationPowerlevel = deviceConfiguration
				};
				deviceName = bleIdentifier.ToDeviceNameWithBrandAndVersionInfo();
				string configurationName = new CyveZo.XPlatform.BleIdentifier.BleIdentifier
				{
					CalibrationPowerlevel = deviceConfiguration
				}.ToDeviceName();
				// The configuration-only identifier's device name supplies its last two
				// characters, which are inserted before the last four characters of the full name.
				// Example: full name "ABCD1234" and a configuration name ending in "XY" give
				// "ABCDXY1234". The full name needs at least four characters and the configuration
				// name at least two, or Substring throws.
				string configurationSuffix = configurationName.Substring(configurationName.Length - 2);
				info.DeviceName = deviceName.Substring(0, deviceName.Length - 4) + configurationSuffix + deviceName.Substring(deviceName.Length - 4);
			}
			else if ((int)hiPlatform.InterfaceType >= 1)
			{
				// Interface types 1 to 3 read firmware and product ID together in one Read call;
				// the device name is the product ID string, trimmed.
				DevInfoFWRevision firmware = await hiPlatform.Get<DevInfoFWRevision>();
				GNDevInfoProductID deviceInfoProductIDProperty = await hiPlatform.Get<GNDevInfoProductID>();
				await hiPlatform.Read(new IHIProperty[2] { firmware, deviceInfoProductIDProperty });
				info.PrivateLabelId = BitConverter.ToUInt16(root.LookupProperty(typeof(GNDevInfoPrivateLabelID)).CachedValue, 0);
				info.FirmwareRevision = firmware.GetFirmwareRevision();
				info.ModelNumber = StringProperty.GetStringFromBytes(root.LookupProperty(typeof(DevInfoModelNumber)).CachedValue);
				deviceName = deviceInfoProductIDProperty.GetDevInfoProductID();
				info.DeviceName = deviceName.Trim();
			}
			// Below interface type 1 neither branch runs, so DeviceName keeps its earlier value
			// and the supported-product check is skipped.
			hearingInstrument.Info = info;
			if ((int)hiPlatform.InterfaceType >= 1)
			{
				// May throw DiscoveryAbortedProductInformationException, which the exception
				// filters in Connected and AttachHearingInstrumentToHIPlatform let propagate
				// instead of logging.
				CheckHearingInstrumentInformation(info);
			}
		}

		/// <summary>
		/// Returns normally for a supported product and throws the product-information abort
		/// otherwise.
		/// </summary>
		private void CheckHearingInstrumentInformation(HearingInstrumentInfo info)
		{
			if (!new HearingInstrumentCheckerBase
			{
				HearingInstrumentInfo = info
			}.IsHearingInstrumentSupported())
			{
				throw new DiscoveryAbortedProductInformationException(DiscoveryAbortReason.ProductInformation, info);
			}
		}

		/// <summary>
		/// With all set, both pairings are re-read; otherwise a pairing already known as true is
		/// kept without a device read, and only false ones are checked again.
		/// </summary>
		internal async Task ReadAccessories(bool all)
		{
			await ReadStreamerTypes(all);
			if (all || !hearingInstrument.IsBTBPaired)
			{
				await ReadBTBPaired();
			}
			if (all || !hearingInstrument.IsRemoteControlPaired)
			{
				await ReadRemoteControlPaired();
			}
		}

		/// <summary>
		/// For interface type 2 and above, re-reads the combined standard-features property and
		/// assigns each entry to the program with the same index. The loop is bounded by both the
		/// fitted-programs bit count and the array length. Unlike ReadAndHandlePrograms, it leaves
		/// DefaultStandardFeatures unchanged; Connected calls it only when no full fitting read
		/// happened.
		/// </summary>
		internal async Task ReadStandardFeatures()
		{
			if ((int)hiPlatform.InterfaceType >= 2)
			{
				GNFittedPrograms fittedPrograms = root.Lookup<GNFittedPrograms>();
				GNAllStdFeatures allStandardFeatures = root.Lookup<GNAllStdFeatures>();
				BitVector fittedProgramsFlag = fittedPrograms.GetFittedPrograms();
				allStandardFeatures?.GetAllStdFeatures();
				await allStandardFeatures.Read();
				StandardFeaturesBLE[] standardFeatures = allStandardFeatures.GetAllStdFeatures();
				for (int i = 0; i < fittedProgramsFlag.FlagCount; i++)
				{
					if (i < standardFeatures.Length)
					{
						Program program = hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
						program.StandardFeatures = new StandardFeatures(standardFeatures[i]);
					}
				}
			}
		}

		internal async Task ReadStreamerTypes(bool all)
		{
			// The pairing table is read one slot at a time: writing the offset property selects a
			// slot, and the following table read returns that slot's accessory type.
			GNProximityPairingOffset proximityOffset = await hiPlatform.Get<GNProximityPairingOffset>();
			GNProximityPairingTable proximityTable = await hiPlatform.Get<GNProximityPairingTable>();
			// The offset starts at StreamerA and is incremented once per streamer whether or not
			// its program is available, so streamers B and C use the next two consecutive enum
			// values.
			HIProximityPairingOffset pairingOffset = HIProximityPairingOffset.StreamerA;
			ProgramIndex[] streamerIndices = new ProgramIndex[3]
			{
				ProgramIndex.StreamerA,
				ProgramIndex.StreamerB,
				ProgramIndex.StreamerC
			};
			foreach (ProgramIndex index in streamerIndices)
			{
				Program program = hearingInstrument.GetProgramForIndex(index) as Program;
				// A full read resets the accessory type first, so an unavailable streamer ends up
				// with NoAccessory; otherwise an unavailable program keeps its previous type.
				if (all)
				{
					program.AccessoryType = ProgramAccessoryType.NoAccessory;
				}
				if (program.IsAvailable)
				{
					await proximityOffset.SetProximityPairingTableOffset((byte)pairingOffset);
					await proximityTable.Read();
					int accessoryType = proximityTable.GetAccessoryType();
					// Accessory values not defined in ProgramAccessoryType leave the program's
					// category and type unchanged.
					if (Enum.IsDefined(typeof(ProgramAccessoryType), accessoryType))
					{
						program.Category = ProgramCategory.DeviceStreamer;
						program.AccessoryType = (ProgramAccessoryType)accessoryType;
					}
				}
				pairingOffset++;
			}
		}

		internal async Task ReadBTBPaired()
		{
			hearingInstrument.IsBTBPaired = await ReadRCOrBTB(HIProximityPairingOffset.BTB);
		}

		internal async Task ReadRemoteControlPaired()
		{
			hearingInstrument.IsRemoteControlPaired = await ReadRCOrBTB(HIProximityPairingOffset.RemoteControl);
		}

		/// <summary>
		/// Selects the given pairing-table slot and returns true only when the accessory found
		/// matches that slot's kind: BTB or BTB2E in the BTB slot, or RC or RC2E in the
		/// RemoteControl slot. An undefined value, any other type, or a mismatch such as an RC
		/// found in the BTB slot returns false.
		/// </summary>
		internal async Task<bool> ReadRCOrBTB(HIProximityPairingOffset type)
		{
			GNProximityPairingOffset proximityOffset = await hiPlatform.Get<GNProximityPairingOffset>();
			GNProximityPairingTable proximityTable = await hiPlatform.Get<GNProximityPairingTable>();
			await proximityOffset.SetProximityPairingTableOffset((byte)type);
			await proximityTable.Read();
			int accessoryType = proximityTable.GetAccessoryType();
			if (Enum.IsDefined(typeof(HIProximityPairingAccessoryType), accessoryType))
			{
				switch ((HIProximityPairingAccessoryType)accessoryType)
				{
				case HIProximityPairingAccessoryType.BTB:
				case HIProximityPairingAccessoryType.BTB2E:
					return HIProximityPairingOffset.BTB == type;
				case HIProximityPairingAccessoryType.RC:
				case HIProximityPairingAccessoryType.RC2E:
					return type == HIProximityPairingOffset.RemoteControl;
				}
			}
			return false;
		}

		/// <summary>
		/// Undefined category numbers become NoDevice.
		/// </summary>
		internal ProgramCategory ToCategory(int category)
		{
			if (Enum.IsDefined(typeof(ProgramCategory), category))
			{
				return (ProgramCategory)category;
			}
			return ProgramCategory.NoDevice;
		}

		/// <summary>
		/// Reads the name of every fitted program; with all set, it also reads category, input
		/// mode, environment ID, TSG flag and standard features. pct is the share of
		/// ConnectingProgress this call fills, ending at 1.0. With all false and pct 0.5, each flag
		/// moves progress from 0.5 toward 1.0 in steps of 0.5 divided by the flag count.
		/// </summary>
		internal async Task ReadAndHandlePrograms(bool all, float pct)
		{
			if (all)
			{
				await ReadHearingInstrumentInformation();
			}
			// Lookups come from the cached tree, so their values are those already read by
			// Connected unless they are read again below.
			GNLastFittedID fittingId = root.Lookup<GNLastFittedID>();
			GNFittedPrograms fittedPrograms = root.Lookup<GNFittedPrograms>();
			GNProgramNameSelector programNameSelector = root.Lookup<GNProgramNameSelector>();
			GNProgramName programName = root.Lookup<GNProgramName>();
			GNProgramCategory category = root.Lookup<GNProgramCategory>();
			GNProgramEnvironmentID environment = root.Lookup<GNProgramEnvironmentID>();
			GNInputMode inputMode = root.Lookup<GNInputMode>();
			GNAllStdFeatures allStandardFeatures = root.Lookup<GNAllStdFeatures>();
			BitVector fittedProgramsFlag = fittedPrograms.GetFittedPrograms();
			allStandardFeatures?.GetAllStdFeatures();
			GNCriticalAlgoStatus criticalAlgoStatus = root.Lookup<GNCriticalAlgoStatus>();
			GNReadDatalogAreaResult datalogArea = root.Lookup<GNReadDatalogAreaResult>();
			GNRemoteCtrl remoteCtrl = root.Lookup<GNRemoteCtrl>();
			if (all)
			{
				// With all set, half of pct covers this two-property read, and that half is then
				// added to pct for the program loop. Example with pct 0.25: this read moves
				// progress from 0.75 to 0.875, then pct becomes 0.375 and the loop still ends at
				// 1.0.
				float halfPct = pct / 2f;
				await hiPlatform.Read(new IHIProperty[2]
				{
					criticalAlgoStatus,
					datalogArea
				}, delegate(IHIPlatform p, int c, int t)
				{
					hearingInstrument.ConnectingProgress = 1f - pct + halfPct * (float)c / (float)t;
				});
				hearingInstrument.LastFittedId = fittingId.GetLastFittedID();
				// Only the iPhone interface type reads the gain-handler flag from the device;
				// every other type enables gain info.
				if (hiPlatform.InterfaceType == HIInterfaceType.IPHone)
				{
					hearingInstrument.GainInfoEnabled = criticalAlgoStatus.GetIPhoneGainHandlerEnabled(0);
				}
				else
				{
					hearingInstrument.GainInfoEnabled = true;
				}
				// Below interface type 5, satisfy state comes from the device and progress falls
				// back to completed when no datalog property exists; from type 5 on, satisfy is
				// forced off and completed.
				if ((int)hiPlatform.InterfaceType < 5)
				{
					hearingInstrument.SatisfyActivated = criticalAlgoStatus.GetSatisfyEnabled(0);
					hearingInstrument.SatisfyProgress = (datalogArea != null) ? datalogArea.GetSatisfyProgressLocal() : HearingGlobals.SatisfyProgressCompleted;
				}
				else
				{
					hearingInstrument.SatisfyActivated = false;
					hearingInstrument.SatisfyProgress = HearingGlobals.SatisfyProgressCompleted;
				}
				hearingInstrument.IsRFTEnabled = ((remoteCtrl != null) ? remoteCtrl.GetRFTEnabled() : false);
				hearingInstrument.IsRFUEnabled = ((remoteCtrl != null) ? remoteCtrl.GetRFUEnabled() : false);
				pct += halfPct;
			}
			else if (hearingInstrument.SatisfyActivated)
			{
				await hiPlatform.Read(new IHIProperty[1] { datalogArea });
				hearingInstrument.SatisfyProgress = ((datalogArea != null) ? datalogArea.GetSatisfyProgressLocal() : HearingGlobals.SatisfyProgressCompleted);
				if (hearingInstrument.SatisfyProgress >= HearingGlobals.SatisfyProgressCompleted)
				{
					hearingInstrument.SatisfyActivated = false;
				}
			}
			// A full read calls ApplyFittedPrograms with false and then true, and sets environment
			// IDs for all fitted programs up front; otherwise only the true call runs.
			if (all)
			{
				hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, false);
				ApplyNativeEnvironmentId(fittedProgramsFlag, environment, 0, fittedProgramsFlag.FlagCount);
			}
			hearingInstrument.ApplyFittedPrograms(fittedProgramsFlag, true);
			StandardFeaturesBLE[] stdFeatures = null;
			// Standard features are taken only on a full read at interface type above 1; otherwise
			// stdFeatures stays null and each program's features are left as they were.
			if ((int)hiPlatform.InterfaceType > 1)
			{
				stdFeatures = (all ? allStandardFeatures.GetAllStdFeatures() : null);
			}
			int completed = 0;
			for (int programIndex = 0; programIndex < fittedProgramsFlag.FlagCount; programIndex++)
			{
				Program program = hearingInstrument.GetProgramForIndex((ProgramIndex)programIndex) as Program;
				if (fittedProgramsFlag[programIndex])
				{
					// The selector must be written before the name (and category) are read,
					// because those reads return data for the selected program index.
					await programNameSelector.SetProgramNameSelector((byte)programIndex);
					if (all)
					{
						await hiPlatform.Read(new IHIProperty[2] { programName, category });
					}
					else
					{
						await hiPlatform.Read(new IHIProperty[1] { programName });
					}
					program.SetFittedName(programName.GetProgramName());
					if (all)
					{
						program.Category = ToCategory(category.GetProgramCategory());
						program.InputMode = (ProgramInputMode)inputMode.GetInputMode((byte)programIndex);
						ApplyNativeEnvironmentId(fittedProgramsFlag, environment, programIndex, 1);
						program.TSGEnabled = criticalAlgoStatus.GetTSGEnabled((byte)programIndex);
						logger.Trace("{0} : {1} ({2}) [{3}]", programIndex, programName.GetProgramName(), category.GetProgramCategory(), environment.GetProgramEnvironmentID((byte)programIndex));
					}
					else
					{
						logger.Trace("{0} : {1}", programIndex, programName.GetProgramName());
					}
				}
				// Runs for unfitted programs too, so every index below the array length has its
				// default and current features replaced.
				if (stdFeatures != null && programIndex < stdFeatures.Length)
				{
					program.DefaultStandardFeatures = new StandardFeatures(stdFeatures[programIndex]);
					program.StandardFeatures = program.DefaultStandardFeatures;
				}
				// completed counts every flag, fitted or not, so the last iteration sets progress
				// to 1 - pct + pct = 1.0.
				hearingInstrument.ConnectingProgress = 1f - pct + pct * (float)(++completed) / (float)fittedProgramsFlag.FlagCount;
			}
		}

		/// <summary>
		/// Concatenates word recognition followed by audiograms; if either property yields no data,
		/// the previous PatientConsentData is kept.
		/// </summary>
		private async Task ReadPatientConsentData()
		{
			GNWordRecognition wordRecognition = await hiPlatform.Get<GNWordRecognition>();
			GNAudiograms audiograms = await hiPlatform.Get<GNAudiograms>();
			await hiPlatform.Read(new IHIProperty[2] { wordRecognition, audiograms });
			if (wordRecognition?.Data != null && audiograms?.Data != null)
			{
				hearingInstrument.PatientConsentData = wordRecognition.Data.Concat(audiograms.Data).ToArray();
			}
		}

		/// <summary>
		/// Reads the whole batch first, then pipes each property from the tree into the model in
		/// array order.
		/// </summary>
		public async Task ReadProperties(IHIProperty[] toRead, HIProgressReading progress)
		{
			await hiPlatform.Read(toRead, progress);
			foreach (IHIProperty property in toRead)
			{
				HIPlatformPiping.PipeToModelInstrument(root, property, hearingInstrument);
			}
		}

		/// <summary>
		/// Progress runs from 0 to 0.5 for the base read, 0.5 to 0.75 for fitting properties on a
		/// full read, and the remainder for programs. Fitting-related values are captured from
		/// cache before the base read, so the comparison afterwards detects what the device
		/// changed.
		/// </summary>
		public async Task Connected(bool all = false)
		{
			try
			{
				// Batching starts before any model change and ends in finally, so notifications
				// are deferred even when a read throws.
				NotifyPropertyChangedBase.BeginUpdating();
				hearingInstrument.IsBatchUpdating = true;
				DateTime stamp = DateTime.Now;
				hearingInstrument.IsReceiverInEarSupported = root.Lookup<GNRieDetectData>() != null;
				IPlatformHolder programsVersion = root.LookupProperty(typeof(GNAvailableProgramsVersion));
				IPlatformHolder fittedPrograms = root.LookupProperty(typeof(GNFittedPrograms));
				IPlatformHolder lastFittingID = root.LookupProperty(typeof(GNLastFittedID));
				IPlatformHolder firmwareRW = root.LookupProperty(typeof(DevInfoFWRevision));
				// Cached bytes are decoded only when they have the expected length of 4 or 8;
				// missing or wrong-sized values count as 0, and a missing firmware revision counts
				// as an empty string.
				uint pvid = programsVersion?.CachedValue != null && programsVersion.CachedValue.Length == 4 ? BitConverter.ToUInt32(programsVersion.CachedValue, 0) : 0u;
				uint fp = fittedPrograms?.CachedValue != null && fittedPrograms.CachedValue.Length == 4 ? BitConverter.ToUInt32(fittedPrograms.CachedValue, 0) : 0u;
				long lfid = ((lastFittingID != null && lastFittingID.CachedValue != null && lastFittingID.CachedValue.Length == 8) ? BitConverter.ToInt64(lastFittingID.CachedValue, 0) : 0);
				string fwid = ((firmwareRW != null && firmwareRW.CachedValue != null && firmwareRW.CachedValue.Length != 0) ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue) : "");
				hearingInstrument.State = HearingInstrumentState.Connecting;
				hearingInstrument.ConnectingProgress = 0.0;
				// The base read takes readable properties that are not OnlyOnRequest, and only
				// those without a cached value or with strategy None, so cached Fitting and
				// Firmware values are skipped here.
				await ReadProperties(root.Map((IPlatformHolder p, IHIProperty e) => e.Readable && p.Strategy != HICachedPropertyStrategy.OnlyOnRequest && (p.CachedValue == null || p.Strategy == HICachedPropertyStrategy.None)).ToArray(), delegate(IHIPlatform p, int c, int t)
				{
					hearingInstrument.ConnectingProgress = 0.5f * (float)c / (float)t;
				});
				bool fullAccessoryRead = false;
				bool shouldApplyStandardFeatures = true;
				string currentFwid = ((firmwareRW != null && firmwareRW.CachedValue != null && firmwareRW.CachedValue.Length != 0) ? StringProperty.GetStringFromBytes(firmwareRW.CachedValue) : "");
				// A firmware change counts only when a non-empty revision was cached before; a
				// first connection with an empty cache does not trigger the Firmware-strategy
				// read.
				bool firmwareChanged = fwid != "" && fwid != currentFwid;
				long lfidnew = ((lastFittingID != null && lastFittingID.CachedValue != null && lastFittingID.CachedValue.Length == 8) ? BitConverter.ToInt64(lastFittingID.CachedValue, 0) : 0);
				// A full read happens when the device's last fitted ID changed across the base
				// read, when the model's LastFittedId differs from it, when all is set, or when
				// firmware changed. For a new device, AttachHearingInstrumentToHIPlatform sets the
				// model value to ulong.MaxValue, which forces this branch.
				if ((lfid != lfidnew || hearingInstrument.LastFittedId != (ulong)lfidnew) | all | firmwareChanged)
				{
					logger.Trace("Lastfitting ID Changed reading all fitting properties");
					shouldApplyStandardFeatures = false;
					// Firmware-strategy properties are added to the Fitting ones only when the
					// firmware revision changed.
					MapMethod map = (firmwareChanged ? new MapMethod((IPlatformHolder p, IHIProperty e) => e.Readable && (p.Strategy == HICachedPropertyStrategy.Fitting || p.Strategy == HICachedPropertyStrategy.Firmware)) : new MapMethod((IPlatformHolder p, IHIProperty e) => e.Readable && p.Strategy == HICachedPropertyStrategy.Fitting));
					await ReadProperties(root.Map(map).ToArray(), delegate(IHIPlatform p, int c, int t)
					{
						hearingInstrument.ConnectingProgress = 0.5 + 0.25 * (float)c / (float)t;
					});
					await ReadPatientConsentData();
					// pct 0.25 hands the last quarter of progress to program handling.
					await ReadAndHandlePrograms(all: true, 0.25f);
					fullAccessoryRead = true;
					hearingInstrument.LastFittedId = (ulong)lfidnew;
				}
				else
				{
					// Without a fitting change, programs are re-read only when the
					// available-programs version or the fitted-programs bits differ from the
					// values cached before the base read.
					int currentProgramsVersion = ((programsVersion != null && programsVersion.CachedValue != null && programsVersion.CachedValue.Length == 4) ? ((int)BitConverter.ToUInt32(programsVersion.CachedValue, 0)) : 0);
					uint currentFittedPrograms = ((fittedPrograms != null && fittedPrograms.CachedValue != null && fittedPrograms.CachedValue.Length == 4) ? BitConverter.ToUInt32(fittedPrograms.CachedValue, 0) : 0u);
					if (currentProgramsVersion != (int)pvid || currentFittedPrograms != fp)
					{
						await ReadAndHandlePrograms(all: false, 0.5f);
					}
				}
				logger.Trace("Timing took {0}ms", DateTime.Now.Subtract(stamp).TotalMilliseconds);
				hearingInstrument.ConnectingProgress = 1.0;
				hearingInstrument.State = HearingInstrumentState.Connected;
				// Standard features are read here only when the full path did not already set
				// them.
				if (shouldApplyStandardFeatures)
				{
					await ReadStandardFeatures();
				}
				using (await _asyncLock.LockAsync())
				{
					// Accessory pairing is fully re-read only after a full fitting read.
					await ReadAccessories(fullAccessoryRead);
				}
				// The tree is stored after all reads, so its cached values include this
				// connection's results for the comparison on the next connection.
				await HIPropertyGroupFactory.Store(root);
				if (hearingInstrument.IsReceiverInEarSupported)
				{
					SetValueForHasActiveVent();
				}
				// Model-to-device piping starts only after the model has been filled from the
				// device; leaving the Connected state unsubscribes it again.
				hearingInstrument.PropertyChanged += Instrument_PropertyChanged;
			}
			catch (Exception ex) when (!(ex is DiscoveryAbortedProductInformationException))
			{
				logger.Error("Caught unknown exception {0}", ex);
			}
			finally
			{
				NotifyPropertyChangedBase.EndUpdating();
				hearingInstrument.IsBatchUpdating = false;
				(hearingInstrument.Owner.OwnerHM as HearingModel).TriggerSystemCompleted();
				hearingInstrument.Owner.CheckAlignment();
			}
		}

		/// <summary>
		/// Builds the advertisement from the model and cached tree. The cached serial number needs
		/// at least ten bytes, and GetHardwarePlatformLiteral throws for an instrument that is none
		/// of the three known platforms, so this call throws too.
		/// </summary>
		public override BLEAdvertisementPackage CreateBLEAdvertisementPackage()
		{
			// The packed byte is reused: DeviceReceiverConfig takes bits 1 to 3 back out, which
			// are the low three bits of the configuration byte.
			byte branRecConfig = this.CreateBranRecConfig();
			return new HIAdvertisementPackage
			{
				LastFittedId = LastFittedIDUtility.ExtractTimestampFromLastFittedID(hearingInstrument.LastFittedId),
				CompleteLocalName = hiPlatform.Device.Name,
				Serialnumber = HIPlatformFastBinding.ConvertSerialNoFromAscii2Hex(root.LookupProperty(typeof(DevInfoSerialNumber)).CachedValue),
				IsLeftSide = (hearingInstrument.Side == HearingInstrumentSide.Left),
				ProductId = hearingInstrument.Info.DeviceId,
				Brand = (byte)hearingInstrument.Info.ProductInfo.Brand,
				OwnNetworkId = NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof(GNOwnID)).CachedValue),
				OtherNetworkId = NetworkIDProperty.ReversedNetworkId(root.LookupProperty(typeof(GNOtherID)).CachedValue),
				ConfigVersion = HearingInstrumentInfo.ConvertFirmwareToConfigVersion(hearingInstrument.Info.FirmwareRevision),
				FirmwareVersion = HearingInstrumentInfo.GetFirmwareVersion(hearingInstrument.Info.FirmwareRevision),
				DeviceOptions = BitConverter.ToUInt16(root.LookupProperty(typeof(GNDevInfoOptions)).CachedValue, 0),
				BranRecConfig = branRecConfig,
				DeviceReceiverConfig = (byte)((branRecConfig >> 1) & 7),
				HardwarePlatform = this.GetHardwarePlatformLiteral(),
				RieDetectData = hearingInstrument.ReceiverInEar
			};
		}

		/// <summary>
		/// HasActiveVent becomes true only for an AV receiver when active vent is supported. Any
		/// exception while parsing is logged and leaves HasActiveVent at its previous value.
		/// </summary>
		private void SetValueForHasActiveVent()
		{
			try
			{
				EPAFitmapChannelData data = ReceiverDataParser.Parse(hearingInstrument.ReceiverInEar).CurrentReceiverData;
				if (data.ReceiverType == CyveZo.XPlatform.HardwareExtensions.ReceiverType.AVReceiver && HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.IsActiveVentSupported)
				{
					hearingInstrument.HasActiveVent = true;
				}
				else
				{
					hearingInstrument.HasActiveVent = false;
				}
			}
			catch (NotSupportedException ex)
			{
				logger.Warn(ex, "NotSupportedException caught in SetValueForHasActiveVent");
			}
			catch (CrcVerificationException ex)
			{
				logger.Error(ex, "CrcVerificationException caught in SetValueForHasActiveVent");
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Exception caught in SetValueForHasActiveVent");
			}
		}

		/// <summary>
		/// Checks the platform flags in the order P6, D1, D2 and returns a fixed literal; if none
		/// is set it throws NotImplementedException.
		/// </summary>
		private string GetHardwarePlatformLiteral()
		{
			if (hearingInstrument.Info.IsP6)
			{
				return "C4.5";
			}
			if (hearingInstrument.Info.IsD1)
			{
				return "C5.0";
			}
			if (hearingInstrument.Info.IsD2)
			{
				return "C6.0";
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Packs brand, configuration and side into one byte: the brand byte in the upper four bits
		/// (higher bits are dropped by the byte cast), the low three bits of the configuration byte
		/// in bits 1 to 3, and bit 0 set for any side other than the enum's zero value. Example:
		/// bytes {2, 5} with a non-zero side give 32 | 10 | 1 = 43.
		/// </summary>
		public byte CreateBranRecConfig()
		{
			byte[] cachedValue = root.LookupProperty(typeof(GNDevInfoBrandID)).CachedValue;
			int sideBit = ((hearingInstrument.Side != 0) ? 1 : 0);
			return (byte)((cachedValue[0] << 4) | ((cachedValue[1] & 7) << 1) | sideBit);
		}

		/// <summary>
		/// Packs ten ASCII digits into five bytes, two digits per byte, with the first digit of
		/// each pair in the low nibble. Example: "0123456789" gives 0x10, 0x32, 0x54, 0x76, 0x98.
		/// Fewer than ten input bytes throws IndexOutOfRangeException, and only '0' to '9' map to a
		/// single nibble.
		/// </summary>
		private static byte[] ConvertSerialNoFromAscii2Hex(byte[] serialNo)
		{
			int index = 0;
			byte[] result = new byte[5];
			do
			{
				int lowDigit = serialNo[2 * index] - 48;
				int highDigit = serialNo[2 * index + 1] - 48;
				result[index] = (byte)(lowDigit | (highDigit << 4));
				index++;
			}
			while (index < result.Length);
			return result;
		}

		/// <summary>
		/// Sets NativeEnvironmentId for fitted programs in the range from startIndex up to
		/// startIndex + length. Program indices map onto environment slots: 0 to 4 stay the same, 5
		/// maps to 4, 6 to 8 map to 5, and 9 or higher map to 6. For example, program 7 reads slot
		/// 5.
		/// </summary>
		private void ApplyNativeEnvironmentId(BitVector fittedProgramsFlag, GNProgramEnvironmentID environment, int startIndex, int length)
		{
			for (int i = startIndex; i < startIndex + length; i++)
			{
				Program program = hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
				if (fittedProgramsFlag[i])
				{
					int programIndex = i;
					if (i == 5)
					{
						programIndex = 4;
					}
					else if (i >= 6 && programIndex <= 8)
					{
						programIndex = 5;
					}
					else if (i >= 9)
					{
						programIndex = 6;
					}
					program.NativeEnvironmentId = environment.GetProgramEnvironmentID((byte)programIndex);
				}
			}
		}

		/// <summary>
		/// Binds this object to the given instrument and platform, then syncs through Connected. A
		/// different device UUID counts as a new device: LastFittedId is set to ulong.MaxValue and
		/// all becomes true, which forces a full read. all is computed before the stored UUID is
		/// overwritten.
		/// </summary>
		public override async Task AttachHearingInstrumentToHIPlatform(IHearingInstrument iinstrument, BLE.HI.IHIPlatform iplatform, bool skipSecurityStatusCheckParam, BLE.HI.TrustedBondInformation? trustedBondInformationParam = null)
		{
			try
			{
				await Singleton.Get<Persistence.IPersistenceManager>();
				hearingInstrument = iinstrument as HearingInstrument;
				if (hearingInstrument.UUID != iplatform.Device.UUID.ToString())
				{
					hearingInstrument.LastFittedId = ulong.MaxValue;
				}
				bool all = hearingInstrument.UUID != iplatform.Device.UUID.ToString();
				hearingInstrument.UUID = iplatform.Device.UUID.ToString();
				hiPlatform = iplatform;
				root = await HIPropertyGroupFactory.GetForPlatform(hiPlatform, hearingInstrument);
				// Existing handlers are removed before adding, so repeated attaches do not stack
				// subscriptions; this runs after hiPlatform is assigned because removal goes
				// through it.
				RemoveHearingInstrumentListeners();
				hiPlatform.OnConnectionStateChanged += HiPlatform_OnConnectionStateChanged;
				hiPlatform.Device.OnDeviceBondStateChanged += HiDeviceOnBondStateChanged;
				hearingInstrument.RSSISubscriberCountChanged += HearingInstrumentRSSISubscriberCountChanged;
				hearingInstrument.OnGetAllGainDataArrayAsync += HearingInstrumentOnGetAllGainDataArrayAsync;
				hearingInstrument.OnGetADLInfoAsync += HearingInstrumentOnGetADLInfoAsync;
				hearingInstrument.OnGetChallengeResponseAsync += HearingInstrumentOnGetChallengeResponseAsync;
				hearingInstrument.OnGetDeviceHistoryRecordAsync += HearingInstrumentOnGetDeviceHistoryRecordAsync;
				hearingInstrument.OnApplyRemoteFineTuningPackageAsync += HearingInstrumentOnApplyRemoteFineTuningPackageAsync;
				// Invoked once directly, so RSSI subscription and bond state match current values
				// without waiting for the first event.
				HearingInstrumentRSSISubscriberCountChanged(hearingInstrument, EventArgs.Empty);
				HiDeviceOnBondStateChanged(hiPlatform.Device);
				// Device-to-model notifications are registered for notifying properties plus gain
				// data.
				await hiPlatform.AddChangeListeners(root.Map((IPlatformHolder p, IHIProperty e) => e.Notifying || e is GNGainData).ToArray(), HI_OnPropertyChanged);
				hearingInstrument.State = HearingInstrumentState.Connecting;
				await Connected(all);
			}
			catch (Exception ex) when (!(ex is DiscoveryAbortedProductInformationException))
			{
				logger.Error("Caught unknown exception {0}", ex);
			}
		}

		/// <summary>
		/// Removes the platform, device and instrument request handlers; RSSI and the model
		/// PropertyChanged handler are managed elsewhere.
		/// </summary>
		private void RemoveHearingInstrumentListeners()
		{
			hiPlatform.OnConnectionStateChanged -= HiPlatform_OnConnectionStateChanged;
			hiPlatform.Device.OnDeviceBondStateChanged -= HiDeviceOnBondStateChanged;
			hearingInstrument.OnGetAllGainDataArrayAsync -= HearingInstrumentOnGetAllGainDataArrayAsync;
			hearingInstrument.OnGetADLInfoAsync -= HearingInstrumentOnGetADLInfoAsync;
			hearingInstrument.OnGetChallengeResponseAsync -= HearingInstrumentOnGetChallengeResponseAsync;
			hearingInstrument.OnGetDeviceHistoryRecordAsync -= HearingInstrumentOnGetDeviceHistoryRecordAsync;
			hearingInstrument.OnApplyRemoteFineTuningPackageAsync -= HearingInstrumentOnApplyRemoteFineTuningPackageAsync;
		}

		/// <summary>
		/// forget sets the instrument to NotUsed; otherwise it goes back to Paired.
		/// </summary>
		public override void DetachHearingInstrumentFromHIPlatform(bool forget)
		{
			RemoveHearingInstrumentListeners();
			hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;
			if (forget)
			{
				hearingInstrument.State = HearingInstrumentState.NotUsed;
			}
			else
			{
				hearingInstrument.State = HearingInstrumentState.Paired;
			}
		}

		/// <summary>
		/// A certificate change ends the wait without marking success, so a certificate-only reply
		/// counts as a failed write rather than a timeout.
		/// </summary>
		private void RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
		{
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Certificate (during Write RFT Certificate)", hearingInstrument.Side);
			writeRFTCertificateTimedOut = false;
			writeRFTCertificateMRE.Set();
		}

		private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate(IHIProperty property)
		{
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Certificate)", hearingInstrument.Side);
			writeRFTCertificateSucceeded = true;
			writeRFTCertificateTimedOut = false;
			writeRFTCertificateMRE.Set();
		}

		private void RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock(IHIProperty property)
		{
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - RFT Notify (during Write RFT Fitting Block)", hearingInstrument.Side);
			writeRFTFittingBlockSucceeded = true;
			writeRFTFittingBlockMRE.Set();
		}

		private ManualResetEvent WaitForHIDisconnectedMRE
		{
			get
			{
				if (waitForHIDisconnectedMRE == null)
				{
					waitForHIDisconnectedMRE = new ManualResetEvent(false);
				}
				return waitForHIDisconnectedMRE;
			}
		}

		/// <summary>
		/// Releases the reboot wait once State changes to anything other than Connected.
		/// </summary>
		private void HearingInstrumentOnPropertyChangedWaitForHIDisconnected(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == PropertyUtility.GetPropertyName(() => hearingInstrument.State) && hearingInstrument.State != HearingInstrumentState.Connected)
			{
				WaitForHIDisconnectedMRE.Set();
			}
		}

		/// <summary>
		/// Runs on every subscriber-count change and once at attach; the flag keeps the RSSI
		/// handler from being added or removed twice.
		/// </summary>
		private void HearingInstrumentRSSISubscriberCountChanged(object sender, EventArgs e)
		{
			if (!rssiListenerAtached && hearingInstrument.RSSISubscriberCount > 0)
			{
				rssiListenerAtached = true;
				hiPlatform.Device.OnRSSIReceived += HiDeviceOnRSSIReceived;
			}
			else if (rssiListenerAtached && hearingInstrument.RSSISubscriberCount == 0)
			{
				hiPlatform.Device.OnRSSIReceived -= HiDeviceOnRSSIReceived;
				rssiListenerAtached = false;
			}
		}

		private void HiDeviceOnRSSIReceived(BLE.IBLEDevice device, float rssiValue)
		{
			// The RSSI value is truncated to an int.
			ApplyHearingInstrumentRSSI((int)rssiValue);
		}

		/// <summary>
		/// Any bond state other than Bonded maps to Unbonded.
		/// </summary>
		private void HiDeviceOnBondStateChanged(BLE.IBLEDevice device)
		{
			if (hiPlatform.Device.BondedState == BLEBondState.Bonded)
			{
				hearingInstrument.LLBondState = HILLBondState.Bonded;
			}
			else
			{
				hearingInstrument.LLBondState = HILLBondState.Unbonded;
			}
		}

		/// <summary>
		/// This request handler and the ones below log a warning and return null, or
		/// ADLInfo.Default for ADL, when the device call throws, instead of rethrowing.
		/// </summary>
		private async Task<byte[]> HearingInstrumentOnGetAllGainDataArrayAsync()
		{
			try
			{
				return await (await hiPlatform.Get<GNAllGainData>()).Read();
			}
			catch (Exception e)
			{
				logger.Warn(e, "Error getting all gain data array");
			}
			return null;
		}

		private async Task<byte[]> HearingInstrumentOnGetChallengeResponseAsync(byte[] challenge)
		{
			try
			{
				return await (await hiPlatform.Get<GNCloudLogin>()).Challenge(challenge);
			}
			catch (Exception e)
			{
				logger.Warn(e, "Error getting HI Challenge");
			}
			return null;
		}

		private async Task<byte[]> HearingInstrumentOnGetDeviceHistoryRecordAsync(byte[] challenge)
		{
			try
			{
				return await (await hiPlatform.Get<GNDHR>()).GetDHR(challenge);
			}
			catch (Exception e)
			{
				logger.Warn(e, "Error getting DHR");
			}
			return null;
		}

		private async Task<ADLInfo> HearingInstrumentOnGetADLInfoAsync()
		{
			logger.Trace("HIPlatformBinding({0}) GetADLInfoAsync", hearingInstrument.Side);
			try
			{
				GNReadADL adlData = await hiPlatform.Get<GNReadADL>();
				await adlData.Read();
				return new ADLInfo(adlData.Timestamp, adlData.Data);
			}
			catch (Exception e)
			{
				logger.Warn(e, "Error getting ADL");
			}
			return ADLInfo.Default();
		}

		/// <summary>
		/// Applies a remote fine-tuning package in three phases, each waiting up to 30 seconds for
		/// a device reaction. It writes the certificate and waits for a notify, streams the
		/// encrypted fitting block and waits for a notify, then writes two zero bytes and waits for
		/// the instrument to leave Connected. Progress steps are 0, 0.05, 0.1, 0.1 to 0.9 while
		/// streaming, 0.95 and 1.0.
		/// </summary>
		private async Task HearingInstrumentOnApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null, CancellationToken? token = null)
		{
			logger.Trace("HIPlatformBinding({0}) ApplyRemoteFineTuningPackageAsync RFTInitialAuthenticationPackage: {1} EncryptedFittingBlock: {2}", hearingInstrument.Side, rftInitialAuthenticationPackage, encryptedFittingBlock);
			progressObserver?.Report(0.0);
			if (rftCertificateProperty == null || rftWriteProperty == null || rftNotifyProperty == null)
			{
				rftCertificateProperty = await hiPlatform.Get<GNRFTCertificate>();
				rftWriteProperty = await hiPlatform.Get<GNRFTWrite>();
				rftNotifyProperty = await hiPlatform.Get<GNRFTNotify>();
			}
			progressObserver?.Report(0.05);
			// If any RFT property is still unavailable, the method returns without error and
			// writes nothing.
			if (rftCertificateProperty == null || rftWriteProperty == null || rftNotifyProperty == null)
			{
				return;
			}
			RFTInitialAuthentication initialAuthentication = null;
			// A malformed package is only logged here; the length check below then rejects it.
			try
			{
				initialAuthentication = new RFTInitialAuthentication(rftInitialAuthenticationPackage);
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "HIPlatformBinding HearingInstrumentOnApplyRemoteFineTuningPackageAsync exception");
			}
			// Rejects a null parse, a null HIID, a zero authentication-data length, or null
			// authentication data; short-circuit evaluation keeps a null initialAuthentication
			// from being dereferenced.
			if (((initialAuthentication != null && initialAuthentication.HIID != null) ? initialAuthentication.HiRFTAuthenticationDataLength : 0) == 0 || initialAuthentication.HiRFTAuthenticationData == null)
			{
				throw new ArgumentException("rftInitialAuthenticationPackage has wrong length or contains invalid data");
			}
			// The package must carry this instrument's Bluetooth address and an HIID equal byte
			// for byte, or ArgumentException is thrown before anything is written.
			if (initialAuthentication.BtAddress != hearingInstrument.Info.BluetoothAddress || !CompareByteArrays(initialAuthentication.HIID, hearingInstrument.Info.HIID))
			{
				throw new ArgumentException("rftInitialAuthenticationPackage is not intended for this hearing instrument");
			}
			// Handlers are attached and flags reset before the write, so a notification arriving
			// during the write is not missed.
			rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
			rftCertificateProperty.OnPropertyChanged += RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;
			writeRFTCertificateSucceeded = false;
			writeRFTCertificateTimedOut = true;
			writeRFTCertificateMRE.Reset();
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft certificate", hearingInstrument.Side);
			await rftCertificateProperty.Write(initialAuthentication.HiRFTAuthenticationData);
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Awaiting write rft certificate response");
			// Waits on a pool thread so the caller is not blocked; the token only stops the wait
			// from starting, and once running it lasts until the event or 30 seconds.
			await Task.Run(() => writeRFTCertificateMRE.WaitOne(TimeSpan.FromSeconds(30.0)), token ?? CancellationToken.None);
			if (!writeRFTCertificateTimedOut)
			{
				logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Received write rft certificate response", hearingInstrument.Side);
			}
			progressObserver?.Report(0.1);
			rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTCertificate;
			rftCertificateProperty.OnPropertyChanged -= RftCertificatePropertyOnPropertyChangedDuringWriteRFTCertificate;
			// Any outcome without a notify fails; the log distinguishes no reply from a
			// certificate-only reply.
			if (!writeRFTCertificateSucceeded)
			{
				if (writeRFTCertificateTimedOut)
				{
					logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed (timeout)", hearingInstrument.Side);
				}
				else
				{
					logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate failed", hearingInstrument.Side);
				}
				throw new RFTCertificateException("Writing RFT certificate failed");
			}
			token?.ThrowIfCancellationRequested();
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT certificate succeeded", hearingInstrument.Side);
			rftNotifyProperty.OnPropertyChanged += RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;
			writeRFTFittingBlockSucceeded = false;
			writeRFTFittingBlockMRE.Reset();
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Write rft fitting block", hearingInstrument.Side);
			// Chunk size defaults to 176 bytes; with a device present it becomes the MTU returned
			// by RequestMTU minus three. Example: a returned MTU of 185 gives 182-byte chunks, so
			// a 400-byte block is written as 182, 182 and 36 bytes, with progress 0.1 + 0.8 ×
			// position / length after each chunk.
			uint mtuSize = 176u;
			if (hiPlatform != null && hiPlatform.Device != null)
			{
				uint negotiatedMtu = await hiPlatform.Device.RequestMTU(mtuSize);
				mtuSize = negotiatedMtu - 3;
			}
			int position = 0;
			while (position < encryptedFittingBlock.Length)
			{
				// Cancellation is checked before each chunk, so cancelling can leave the block
				// partly written.
				token?.ThrowIfCancellationRequested();
				int chunkLength = Math.Min((int)mtuSize, encryptedFittingBlock.Length - position);
				byte[] chunk = new byte[chunkLength];
				Array.Copy(encryptedFittingBlock, position, chunk, 0, chunkLength);
				position += chunkLength;
				logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Number of rft fitting block bytes written so far: {1}", hearingInstrument.Side, position);
				await rftWriteProperty.Write(chunk);
				progressObserver?.Report(0.1 + 0.8 * ((double)position / (double)encryptedFittingBlock.Length));
			}
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block completed", hearingInstrument.Side);
			token?.ThrowIfCancellationRequested();
			// Same 30-second wait as for the certificate; only the fitting-block notify handler
			// sets success.
			await Task.Run(() => writeRFTFittingBlockMRE.WaitOne(TimeSpan.FromSeconds(30.0)), token ?? CancellationToken.None);
			rftNotifyProperty.OnPropertyChanged -= RftNotifyPropertyOnPropertyChangedDuringWriteRFTFittingBlock;
			if (!writeRFTFittingBlockSucceeded)
			{
				logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block failed", hearingInstrument.Side);
				throw new RFTFittingBlockException("Writing RFT fitting block failed (write operation timed out)");
			}
			logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Writing RFT fitting block succeeded", hearingInstrument.Side);
			progressObserver?.Report(0.95);
			try
			{
				logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Rebooting hearing instrument", hearingInstrument.Side);
				// Per the log this write reboots the instrument; a BLEDeviceException from it is
				// logged as the reboot and not treated as failure.
				await rftWriteProperty.Write(new byte[2]);
			}
			catch (BLEDeviceException ex)
			{
				logger.Warn(ex, "HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Hearing instrument rebooted: " + ex.Message);
			}
			// Waits only if still Connected; if the instrument stays Connected for the whole 30
			// seconds, RFTRebootHIException is thrown.
			if (hearingInstrument.State == HearingInstrumentState.Connected)
			{
				hearingInstrument.PropertyChanged += HearingInstrumentOnPropertyChangedWaitForHIDisconnected;
				WaitForHIDisconnectedMRE.Reset();
				await Task.Run(() => WaitForHIDisconnectedMRE.WaitOne(30000), token ?? CancellationToken.None);
				hearingInstrument.PropertyChanged -= HearingInstrumentOnPropertyChangedWaitForHIDisconnected;
				if (hearingInstrument.State == HearingInstrumentState.Connected)
				{
					logger.Trace("HIPlatformBinding({0}) HearingInstrumentOnApplyRemoteFineTuningPackageAsync - Reboot HI failed", hearingInstrument.Side);
					throw new RFTRebootHIException("Timeout while waiting for hearing instrument to start up after reboot");
				}
			}
			token?.ThrowIfCancellationRequested();
			progressObserver?.Report(1.0);
		}

		/// <summary>
		/// Two nulls are equal; one null is unequal; otherwise the arrays must match in length and
		/// every byte.
		/// </summary>
		private static bool CompareByteArrays(byte[] ba1, byte[] ba2)
		{
			if (ba1 != null && ba2 != null)
			{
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
			return ba1 == null && ba2 == null;
		}

		/// <summary>
		/// Forwards every model property change to the device by property name; subscribed only
		/// while connected.
		/// </summary>
		private void Instrument_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			HIPlatformPiping.PipeToPhysicalInstrument(hiPlatform, hearingInstrument, e.PropertyName);
		}

		/// <summary>
		/// Writes the selector and then the name as a pair under programlock; a BLEDeviceException
		/// is swallowed.
		/// </summary>
		private async Task SetProgramName(Program p)
		{
			using (await programlock.LockAsync())
			{
				try
				{
					GNProgramNameSelector selector = await hiPlatform.Get<GNProgramNameSelector>();
					GNProgramName name = await hiPlatform.Get<GNProgramName>();
					await selector.SetProgramNameSelector((byte)p.Index);
					await name.SetProgramName(p.OriginalName);
				}
				catch (BLEDeviceException)
				{
				}
			}
		}

		/// <summary>
		/// Device notifications registered in AddChangeListeners are piped into the model through
		/// the cached tree.
		/// </summary>
		private void HI_OnPropertyChanged(IHIProperty property)
		{
			HIPlatformPiping.PipeToModelInstrument(root, property, hearingInstrument);
		}

		/// <summary>
		/// Connected starts a full sync without awaiting it. Connecting, Discovering and
		/// Disconnected update the model state and stop model-to-device piping until the next
		/// Connected run subscribes again. Other states are ignored, and exceptions are logged.
		/// </summary>
		private void HiPlatform_OnConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state)
		{
			try
			{
				logger.Trace("State {0} for {1}", state, platform.Device.UUID);
				if (state == HIPlatformConnectionState.Connected)
				{
					Connected().FireAndForgetSafeAsync();
				}
				else if (state == HIPlatformConnectionState.Connecting || state == HIPlatformConnectionState.Discovering)
				{
					hearingInstrument.State = HearingInstrumentState.Connecting;
					hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;
				}
				else if (state == HIPlatformConnectionState.Disconnected)
				{
					hearingInstrument.State = HearingInstrumentState.Paired;
					hearingInstrument.PropertyChanged -= Instrument_PropertyChanged;
				}
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "HiPlatform_OnConnectionStateChanged");
			}
		}
	}
}
