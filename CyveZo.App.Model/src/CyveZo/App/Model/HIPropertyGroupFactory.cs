/*
 * Builds the property tree for a connected instrument. It restores a tree persisted as JSON under
 * a key made from the device UUID and CacheVersion, or builds the default layout from
 * CreateForPlatform, and then attaches the platform and instrument to every node. Store writes the
 * tree back under the same key, so the holder must already have its Platform set by
 * AttachPlatform. A restored tree replaces CreateForPlatform's layout entirely, so layout changes
 * reach devices that already have a cache entry only when CacheVersion changes the key.
 */
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using CyveZo.App.Persistence;
using System.Threading.Tasks;
using static CyveZo.App.Common.Logging.LogProvider;

namespace CyveZo.App.Model
{
    /// <summary>
    /// Factory to get initialized properties grouped for a platform
    /// </summary>
    internal static class HIPropertyGroupFactory
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(HIPropertyGroupFactory));
        /// <summary>
        /// Part of the cache key. Raising it makes every earlier persisted tree unreachable, and
        /// the next GetForPlatform falls back to CreateForPlatform. Entries stored under old keys
        /// are not removed here.
        /// </summary>
        private const int CacheVersion = 3;

        /// <summary>
        /// Returns the root group with the platform and instrument attached. A null setting, a
        /// deserialization exception or a null deserialization result all lead to a freshly built
        /// tree. The exception is logged and not rethrown.
        /// </summary>
        internal static async Task<IPlatformHolder> GetForPlatform(IHIPlatform platform, HearingInstrument instrument)
        {
            var persistor = await Singleton.Get<IPersistenceManager>();
            HIPropertyGroup root = null;

            var persistedRoot = persistor.GetUserSettingAsString(GetCacheNameForPlatform(platform));
            if (persistedRoot != null)
            {
                // Logs the whole persisted JSON at debug level.
                logger.Debug(persistedRoot);
                try
                {
                    // TypeNameHandling.Auto matches the setting used in Store. It lets Json.NET
                    // read the type names written for IPlatformHolder entries, so each group and
                    // each HICachedProperty<T> comes back as its concrete type rather than the
                    // interface.
                    root = JsonConvert.DeserializeObject<HIPropertyGroup>(persistedRoot, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                }
                catch (System.Exception e)
                {
                    logger.Error(e, "Error in GetForPlatform");
                }
            }

            if (root == null)
            {
                // Reached only when no usable cache exists. The fresh tree is not persisted here;
                // that takes a separate Store call.
                root = CreateForPlatform(platform);
            }

            // Runs for restored and fresh trees alike, so every node receives the current platform
            // and instrument.
            await root.AttachPlatform(platform, instrument);

            return root;
        }

        /// <summary>
        /// Serializes the whole tree reachable from holder, indented and with type names, and saves
        /// it under the key for holder.Platform. Building that key dereferences
        /// holder.Platform.Device, so the platform must already be attached.
        /// </summary>
        internal static async Task Store(this IPlatformHolder holder)
        {
            var persistor = await Singleton.Get<IPersistenceManager>();
            var key = GetCacheNameForPlatform(holder.Platform);
            var root = JsonConvert.SerializeObject(holder, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            persistor.SetUserSetting(key, root);
        }

        internal static string GetCacheNameForPlatform(IHIPlatform platform)
        {
            // Example: a device whose UUID renders as U gets the key cache.U.3 with the current
            // CacheVersion.
            return $"cache.{platform.Device.UUID.ToString()}.{CacheVersion}";
        }

        /// <summary>
        /// Default tree: a root named after the platform's interface type holding five groups of
        /// HICachedProperty nodes, each built with its own HICachedPropertyStrategy. Order matters,
        /// because Lookup and LookupProperty return the first match and Map lists results in tree
        /// order.
        /// </summary>
        internal static HIPropertyGroup CreateForPlatform(IHIPlatform platform)
        {
            // Because the JSON stores these concrete type names, renaming or moving a property
            // type can make an older cache entry fail to deserialize. GetForPlatform then logs the
            // error and falls back to this layout.
            return new HIPropertyGroup(
                platform.InterfaceType.ToString(),
                new IPlatformHolder[]
                {
                    new HIPropertyGroup("Instrument information",
                        new IPlatformHolder[]
                        {
                            new HICachedProperty<HI.DevInfo.DevInfoSerialNumber>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.Device.DeviceBTAddress>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.Device.DeviceHIID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.GN.GNDevInfoDeviceID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNDevInfoBrandID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNDevInfoOptions>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.GN.GNDevInfoProductID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.GN.GNDevInfoFamilyName>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.GN.GNDevInfoPrivateLabelID>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.DevInfo.DevInfoFWRevision>(HICachedPropertyStrategy.None),
                            new HICachedProperty<HI.DevInfo.DevInfoHWRevision>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.DevInfo.DevInfoManufacturerName>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.DevInfo.DevInfoModelNumber>(HICachedPropertyStrategy.Firmware),
                            new HICachedProperty<HI.DevInfo.DevInfoPnPID>(HICachedPropertyStrategy.Firmware)
                        }),
                    new HIPropertyGroup("Fitting information",
                        new IPlatformHolder[]
                        {
                            new HICachedProperty<HI.GN.GNLastFittedID>(HICachedPropertyStrategy.None),
                            new HICachedProperty<HI.GN.GNLeftRight>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNOwnID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNOtherID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNEarPieceConfiguration>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNAudiograms>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<HI.GN.GNSpeechNoiseRatio>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<HI.GN.GNWordRecognition>(HICachedPropertyStrategy.OnlyOnRequest),
                        }),
                    new HIPropertyGroup("Fitting settings",
                        new IPlatformHolder[]
                        {
                            new HICachedProperty<GNFittedPrograms>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNProgramNameSelector>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProgramName>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNCurrentActiveStreamProgram>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNBondedBTAddress>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNBondedSerialNumber>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNAutomaticStreaming>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNInputMode>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNProgramCategory>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProgramEnvironmentID>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.GN.GNAttenuationDefaults>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<HI.Fit.FitFittingData>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNProximityPairingOffset>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNProximityPairingTable>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNCriticalAlgoStatus>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNRemoteCtrl>(HICachedPropertyStrategy.Fitting),
                            new HICachedProperty<GNAccessoryWhiteList>(HICachedPropertyStrategy.OnlyOnRequest),
                            new HICachedProperty<GNReadDatalogAreaResult>(HICachedPropertyStrategy.OnlyOnRequest),
                        }),
                    new HIPropertyGroup("Program state",
                        new IPlatformHolder[]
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
                            new HICachedProperty<GNRieDetectData>(HICachedPropertyStrategy.None),
                        }),
                    new HIPropertyGroup("Instrument state",
                        new IPlatformHolder[]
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
                            new HICachedProperty<GNFeatureSupport>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNDeleteStreamerBonding>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNMediaType>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNAccelerometerTapConfig>(HICachedPropertyStrategy.None),
                            new HICachedProperty<GNAuracastControlPoint>(HICachedPropertyStrategy.None)

                        })
                }
            );
        }
    }

}
