/*
 * Builds and persists the tree of property holders for one instrument connection. HIPropertyGroup
 * is a named inner node that forwards attach, map and lookup calls to its children in order, while
 * HICachedProperty leaves hold the BLE properties. The factory rebuilds the tree from JSON stored
 * per device UUID and cache version, falls back to a fixed default tree, and attaches the platform
 * before returning it; Store writes the tree back in the same format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using BLE.HI;
using System.Runtime.CompilerServices;
using BLE.HI.GN;
using BLE.HI.Fit;

namespace Model
{
	// will not use to transfer to client, hence no data types exposed

	internal class HIPropertyGroup : IPlatformHolder
    {
		string name;

		/// <summary>
		/// Lets Json.NET create a group when rebuilding a cached tree; name and children then
		/// arrive through the Name and Children setters.
		/// </summary>
		public HIPropertyGroup()
		{ }

		/// <summary>
		/// holders must not be null, since AttachPlatform, Map and both lookups iterate it
		/// directly.
		/// </summary>
		public HIPropertyGroup(string name, IPlatformHolder[] holders)
		{
			this.name = name;
			this.holders = holders;
		}

		public string Name { get => name; set => name = value; }
		/// <summary>
		/// Groups cache nothing themselves: Strategy always reads None and CachedValue always reads
		/// null, and both setters discard what deserialization passes in.
		/// </summary>
		public HICachedPropertyStrategy Strategy { get => HICachedPropertyStrategy.None; set { } }
		public IPlatformHolder[] Children { get => holders; set => holders = value; }
		public byte[] CachedValue { get => null; set { } }
		public IHIPlatform Platform => platform;

		IHIPlatform platform;
		HearingInstrument instrument;
		IPlatformHolder[] holders;

		/// <summary>
		/// Children are attached one at a time in array order, each awaited; a child that throws
		/// stops the rest, and the exception reaches the caller.
		/// </summary>
		public async Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument)
		{
			this.platform = hiPlatform;
			this.instrument = instrument;
			foreach (var holder in holders)
			{
				await holder.AttachPlatform(platform, instrument);
			}
		}

		/// <summary>
		/// Concatenates each child's results in child order.
		/// </summary>
		public List<IHIProperty> Map(MapMethod mapMethod)
		{
			var res = new List<IHIProperty>();
			foreach (var holder in holders)
			{
				res.AddRange(holder.Map(mapMethod));
			}
			return res;
		}

		/// <summary>
		/// Returns the first match in child order, searching each child fully before the next; null
		/// when no child has one.
		/// </summary>
		public S Lookup<S>() where S : class, IHIProperty
		{
			foreach (var holder in holders)
			{
				var match = holder.Lookup<S>();
				if (match != null)
					return match;
			}
			return null;
		}

		/// <summary>
		/// The same first-match search as Lookup&lt;S&gt;, but by runtime type, returning the
		/// holder so pipes can call ValueChanged on it.
		/// </summary>
		public IPlatformHolder LookupProperty(Type t)
		{
			foreach (var holder in holders)
			{
				var match = holder.LookupProperty(t);
				if (match != null)
					return match;
			}
			return null;
		}

		/// <summary>
		/// A group has nothing to refresh, so a ValueChanged that reaches it does nothing.
		/// </summary>
		public void ValueChanged() { }
	}

	static class HIPropertyGroupFactory
	{
		static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(HIPropertyGroupFactory));
		/// <summary>
		/// CacheVersion is part of the cache key; raising it means older stored trees are never
		/// read, and each device starts again from CreateForPlatform.
		/// </summary>
		const int CacheVersion = 3;

		static internal async Task<IPlatformHolder> GetForPlatform(IHIPlatform platform, HearingInstrument instrument)
		{
			var persistenceManager = await Singleton.Get<Persistence.IPersistenceManager>();

			HIPropertyGroup root = null;
			// A null setting means nothing was stored under this device and version.
			var cachedRootJson = persistenceManager.GetUserSettingAsString(GetCacheNameForPlatform(platform));
			if (cachedRootJson != null)
			{
				logger.Debug(cachedRootJson);
				try
				{
					// TypeNameHandling.All lets Json.NET restore the concrete holder types Store
					// recorded, including generic HICachedProperty<T> leaves; these settings must
					// match Store's.
					root = Newtonsoft.Json.JsonConvert.DeserializeObject<HIPropertyGroup>(cachedRootJson, new Newtonsoft.Json.JsonSerializerSettings
					{
						TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All
					});
				}
				catch (Exception e)
                {
					// A parse failure is only logged; root stays null and the default tree is
					// built instead.
					logger.Error(e, "Error in GetForPlatform");
				}
			}

			if (root == null)
			    root = CreateForPlatform(platform);
			
			// Cached and fresh trees alike are attached here, so every holder has the current
			// platform and instrument before use.
			await root.AttachPlatform(platform, instrument);

			return root;
		}

		/// <summary>
		/// The key comes from holder.Platform, so the holder must already be attached; a group's
		/// platform stays null until AttachPlatform runs.
		/// </summary>
		static internal async Task Store(this IPlatformHolder holder)
		{
			var persistenceManager = await Singleton.Get<Persistence.IPersistenceManager>();

			var cname = GetCacheNameForPlatform(holder.Platform);
			// Indented JSON with TypeNameHandling.All, so each object carries the $type entry
			// GetForPlatform depends on.
			var cvalue = Newtonsoft.Json.JsonConvert.SerializeObject(holder, Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings
			{
				TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All
			});
			persistenceManager.SetUserSetting(cname, cvalue);
		}

		static internal string GetCacheNameForPlatform(IHIPlatform platform)
		{
			// Example: device UUID U with CacheVersion 3 gives the key cache.U.3.
			return $"cache.{platform.Device.UUID.ToString()}.{CacheVersion}";
		}

		static internal HIPropertyGroup CreateForPlatform(IHIPlatform platform)
		{
			// Default tree: the root is named after the platform's interface type and holds five
			// groups, each leaf pairing a property type with its cache strategy. A pipe whose
			// property type is absent here finds no holder through LookupProperty and skips the
			// holder notification. Devices that already have a stored tree keep it, so edits here
			// reach them only after CacheVersion changes.
			return new HIPropertyGroup(platform.InterfaceType.ToString(), new IPlatformHolder[]
			{
				new HIPropertyGroup("Instrument information", new IPlatformHolder[]
				{
					new HICachedProperty<DevInfoSerialNumber>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DeviceBTAddress>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DeviceHIID>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<GNDevInfoDeviceID>(HICachedPropertyStrategy.Firmware), 
					new HICachedProperty<GNDevInfoBrandID>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNDevInfoOptions>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<GNDevInfoProductID>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<GNDevInfoFamilyName>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<GNDevInfoPrivateLabelID>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DevInfoFWRevision>(HICachedPropertyStrategy.None),
					new HICachedProperty<DevInfoHWRevision>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DevInfoManufacturerName>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DevInfoModelNumber>(HICachedPropertyStrategy.Firmware),
					new HICachedProperty<DevInfoPnPID>(HICachedPropertyStrategy.Firmware),
				}),
				new HIPropertyGroup("Fitting information", new IPlatformHolder[]
				{
					new HICachedProperty<GNLastFittedID>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNLeftRight>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNOwnID>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNOtherID>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNEarPieceConfiguration>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNAudiograms>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNSpeechNoiseRatio>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNWordRecognition>(HICachedPropertyStrategy.OnlyOnRequest),
				}),
				new HIPropertyGroup("Fitting settings", new IPlatformHolder[]
				{
					new HICachedProperty<GNFittedPrograms>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNProgramNameSelector>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNProgramName>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNInputMode>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNProgramCategory>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNProgramEnvironmentID>((HICachedPropertyStrategy.Fitting)),
					new HICachedProperty<GNAttenuationDefaults>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<FitFittingData>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNProximityPairingOffset>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNProximityPairingTable>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNCriticalAlgoStatus>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNRemoteCtrl>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNAccessoryWhiteList>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNReadDatalogAreaResult>(HICachedPropertyStrategy.OnlyOnRequest)
				}),
				new HIPropertyGroup("Program state", new IPlatformHolder[]
				{
					new HICachedProperty<GNCurrentActiveProgram>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNMicAttenuation>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNStreamType>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNStreamStatus>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNStreamAttenuation>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNStreamBalanceStatus>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNUnmuteDefault>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNGainData>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNStdFeatures>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNRieDetectData>(HICachedPropertyStrategy.None)
				}),
				new HIPropertyGroup("Instrument state", new IPlatformHolder[]
				{
					new HICachedProperty<GNAvailablePrograms>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNAvailableProgramsVersion>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNHiState>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNBatteryLevel>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNPushButton>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNSecurityStatus>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNAllVolumes>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNAllGainData>(HICachedPropertyStrategy.None),
					new HICachedProperty<GNAllStdFeatures>(HICachedPropertyStrategy.Fitting),
					new HICachedProperty<GNDebugInfo>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNHIType>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNLed>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNMelody>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNFactoryReset>(HICachedPropertyStrategy.OnlyOnRequest),
					new HICachedProperty<GNActiveVent>(HICachedPropertyStrategy.None)
				})
			});
		}
	}
}
