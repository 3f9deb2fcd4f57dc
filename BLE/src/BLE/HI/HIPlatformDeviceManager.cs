/*
 * Connects BLE devices to IHIPlatform objects and keeps at most one platform per device. Connect
 * takes a per-device async lock, requests the normal MTU and probes services in a fixed order:
 * DFU, then GN (the P6-and-later characteristic check before the P5-or-earlier one), then
 * third-party LEA. The first match wins. The chosen platform carries its GATT description, is
 * initialized and is stored in a dictionary that Get and both Disconnect overloads read and change
 * under a plain monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Common;
using static Common.Logging.LogProvider;
using BLE.GATT;

using Nito.AsyncEx;
using AsyncLock = Nito.AsyncEx.AsyncLock;

[assembly: InternalsVisibleTo ("BLE.Client.iOS")]
[assembly: InternalsVisibleTo ("BLE.Client.Android")]
namespace BLE.HI
{
		internal class HIPlatformDeviceManager : IHIPlatformDeviceManager
		{
				private static readonly Common.Logging.ILogger logger = LogManager.GetLogger<HIPlatformDeviceManager>();

				/// <summary>
				/// Each probe list holds one UUID; the DFU and LEA probes demand that exactly that
				/// many services are found.
				/// </summary>
				private static readonly List<Guid> dfuServiceUUIDs = new List<Guid> { GNConstants.DFUService };
				private static readonly List<Guid> gnServiceUUIDs = new List<Guid> { GNConstants.GNService };
				private static readonly List<Guid> p5ServiceUUIDs = new List<Guid> { GNConstants.P5Service };
				private static readonly List<Guid> leaServiceUUIDs = new List<Guid> { GNConstants.LeaService };

				/// <summary>
				/// Passed unchanged to each HandleBasedPlatform built here; it is null when the
				/// factory was given no key.
				/// </summary>
				internal readonly byte[] baseKey;

				private readonly Dictionary<IBLEDevice, IHIPlatform> _devices = new Dictionary<IBLEDevice, IHIPlatform> ();
				/// <summary>
				/// One AsyncLock per device, created on first use under _deviceLocksLock.
				/// </summary>
				readonly Dictionary<IBLEDevice, AsyncLock> _deviceLocks = new Dictionary<IBLEDevice, AsyncLock> ();
				readonly AsyncLock _deviceLocksLock = new AsyncLock ();
				/// <summary>
				/// Guards _devices only, separate from the async locks, so Get and Disconnect do
				/// not wait for a Connect in progress.
				/// </summary>
				private readonly object _devicesSync = new object ();

				public HIPlatformDeviceManager (byte[] key)
				{
						baseKey = key;
				}

				/// <summary>
				/// Returns the stored platform if there is one, otherwise the newly detected one,
				/// or null when no probe matches. Concurrent calls for one device queue on its
				/// lock, so the later caller finds the stored platform instead of probing again.
				/// </summary>
				public async Task<IHIPlatform> Connect (IBLEDevice device, List<Guid> serviceUUIDs, CancellationToken token = default(CancellationToken))
				{
					var descriptionManager = await Singleton.Get<IGATTDescriptionManager>();
					List<Guid> deviceUUIDs = FallbackForServiceUUIDS(serviceUUIDs);

					using (await ExclusiveDeviceLock(device)) {
						var platform = Get (device);
						if (platform == null) {
							logger.Trace("{0} connecting for platform", device.UUID);

							await device.RequestMTU(GNConstants.NormalMTU);
							// A device exposing the DFU service is treated as DFU even when GN
							// services are also present; LEA is tried only when neither DFU nor GN
							// matches.
							platform = (await DetectAndCreateDFUPlatform(device, descriptionManager))
								?? (await DetectAndCreateHIPlatform(device, descriptionManager, deviceUUIDs))
								?? (await DetectAndCreateThirdParty(device, descriptionManager));

							if (platform != null) {
								// Initialized before storing, so if initialization throws nothing
								// is stored and the next Connect probes again.
								await platform.InitializePlatform (device, platform.ServerDescription);
								lock (_devicesSync) _devices.Add (device, platform);
							}
						}
					}
					logger.Trace("{0} Returning platform", device.UUID);
					return Get (device);
				}

				/// <summary>
				/// Null or empty input falls back to the single GN service UUID.
				/// </summary>
				private List<Guid> FallbackForServiceUUIDS(List<Guid> serviceUUIDs)
				{
					if (serviceUUIDs == null || !serviceUUIDs.Any())
					{
						return gnServiceUUIDs;
					}
					return serviceUUIDs;
				}

				 /// <summary>
				 /// Returns null when none of the requested services are found; otherwise the
				 /// P5-or-earlier check runs only if the P6-and-later check returns null.
				 /// </summary>
				 private async Task<IHIPlatform> DetectAndCreateHIPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<Guid> serviceUUIDs)
				{
						logger.Trace("{0} checking GN Services ({1})", device.UUID, String.Join(",", serviceUUIDs));
						var gnServices = await device.DiscoverServices(serviceUUIDs);
						if (gnServices.Any())
						{
							logger.Trace("{0} found GN Services", device.UUID);
							IHIPlatform platform = await DetectAndCreateP6AndLater(device, descriptionManager, gnServices);
							if (platform == null)
							{
								platform = await DetectAndCreateP5OrEalier(device, descriptionManager, gnServices);
							}
							return platform;
						}
						return null;
					}

				/// <summary>
				/// Requires the GN service itself among those found. A discovered P5 service then
				/// selects NativeStream, otherwise NativePtD, for both the interface type and the
				/// GATT description.
				/// </summary>
				private async Task<IHIPlatform> DetectAndCreateP5OrEalier(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
				{
					if (gnServices.Any(s => s.UUID == GNConstants.GNService))
					{
						logger.Trace("{0} checking P5 Services ({1})", device.UUID, String.Join(",", p5ServiceUUIDs));
						var p5Services = await device.DiscoverServices(p5ServiceUUIDs);
						CharacteristicsBasedPlatform platform = null;
						if (p5Services.Any()) {
							platform = new CharacteristicsBasedPlatform ()
							{
								InterfaceType = HIInterfaceType.NativeStream
							};
						} else {
							platform = new CharacteristicsBasedPlatform {
								InterfaceType = HIInterfaceType.NativePtD
							};
						}

						var type = p5Services.Any() ? GATTDescriptionPlatform.NativeStream : GATTDescriptionPlatform.NativePtD;
						var description = await descriptionManager.GetDescription (type);
						platform.serverDescription = description;

						return platform;
					}
					return null;
				}

					/// <summary>
					/// Accepts the first service whose discovery returns three characteristics, as
					/// many as required. The first byte of the version value, read here, sets both
					/// the interface type and the GATT description. The platform gets every
					/// discovered GN service UUID.
					/// </summary>
					private async Task<IHIPlatform> DetectAndCreateP6AndLater(IBLEDevice device, IGATTDescriptionManager descriptionManager, List<IBLEService> gnServices)
					{
					  var requiredUUIDs = new List<Guid> { GNConstants.GNCommand, GNConstants.GNNotify, GNConstants.GNVersion };	
						foreach (var service in gnServices)
						{
							List<IBLECharacteristics> introspection = await service.DiscoverCharacteristics(requiredUUIDs);
							if (introspection.Count == requiredUUIDs.Count)
							{
								var versionCharacteristic = introspection.First(e => e.UUID == GNConstants.GNVersion);
								await versionCharacteristic.Read();

								var gnVersionConverter = new HI.GN.GnVersionConverter(versionCharacteristic.Data[0]);

								var platform = new HandleBasedPlatform(false, baseKey, gnServices.Select(s => s.UUID).ToList())
								{
									InterfaceType = gnVersionConverter.ToHiInterfaceType()
								};
								var description = await descriptionManager.GetDescription(gnVersionConverter.ToGattDescriptionPlatform());
								platform.serverDescription = description;
								return platform;
							}
						}
						return null;
					}


			  private async Task<IHIPlatform> DetectAndCreateThirdParty (IBLEDevice device, IGATTDescriptionManager descriptionManager)
				{
						logger.Trace("{0} checking LEA Services ({1})", device.UUID, String.Join(",", leaServiceUUIDs));
						List<IBLEService> leaServices = await device.DiscoverServices(leaServiceUUIDs);
						if (leaServices.Count == leaServiceUUIDs.Count)
						{
						logger.Trace("{0} found LEA Services", device.UUID);
						CharacteristicsBasedPlatform platform = new CharacteristicsBasedPlatform ()
						{
							InterfaceType = HIInterfaceType.ThirdParty
						};
						var description = await descriptionManager.GetDescription (GATTDescriptionPlatform.NonGN);
						platform.serverDescription = description;
						return platform;
					}
					return null;
				}

				/// <summary>
				/// Needs the DFU service with both the DFU command and notify characteristics. The
				/// handle-based platform gets true as its first argument, where the GN path passes
				/// false.
				/// </summary>
				private async Task<IHIPlatform> DetectAndCreateDFUPlatform(IBLEDevice device, IGATTDescriptionManager descriptionManager)
				{
						logger.Trace("{0} checking DFU Services ({1})", device.UUID, String.Join(",", dfuServiceUUIDs));
						var dfuServices = await device.DiscoverServices(dfuServiceUUIDs);
						if (dfuServices.Count == dfuServiceUUIDs.Count)
						{
						logger.Trace("{0} found DFU Services", device.UUID);
						var requiredUUIDs = new List<Guid> { GNConstants.DFUCommand, GNConstants.DFUNotify };

						foreach (var service in dfuServices) {
							var introspection = await service.DiscoverCharacteristics(requiredUUIDs);
							if (introspection.Count == requiredUUIDs.Count) {
								var platform = new HandleBasedPlatform(true, baseKey, dfuServices.Select(s => s.UUID).ToList())
								{
									InterfaceType = HIInterfaceType.DFU
								};
								var description = await descriptionManager.GetDescription(GATTDescriptionPlatform.Palpatine6DFU);
								platform.serverDescription = description;
								return platform;
							}
						}
					}
					return null;
				}

				/// <summary>
				/// Null for a device with no stored platform.
				/// </summary>
				public IHIPlatform Get (IBLEDevice device)
				{
						IHIPlatform platform;
						lock (_devicesSync) return _devices.TryGetValue (device, out platform) ? platform : null;
				}

				/// <summary>
				/// Only a BasePlatform is handled; other implementations are ignored. The entry is
				/// removed before the platform's Disconnect runs, outside the monitor.
				/// </summary>
				public void Disconnect (IHIPlatform platform)
				{
						BasePlatform p = platform as BasePlatform;
						if (p != null) {
							lock (_devicesSync) if (_devices.ContainsKey (p.device)) {
								_devices.Remove (p.device);
							}
							p.Disconnect ();
						}
				}

				/// <summary>
				/// Drops any stored platform and disconnects the device itself; the platform's own
				/// Disconnect is not called.
				/// </summary>
				public void Disconnect (IBLEDevice device)
				{
						lock (_devicesSync) if (_devices.ContainsKey (device)) {
								_devices.Remove (device);
						}
						device.Disconnect ();
				}

				/// <summary>
				/// This method establish an exclusive lock on a specific device, if someone else has a lock, will it wait.
				/// Exclusive being defined as exclusive within the BLE.HI.HIPlatformDeviceManager only! This class can only 
				/// manipulate one device at the time. However it will not exclude other BLE operations. 
				/// </summary>
				/// <returns>The device lock.</returns>
				/// <param name="device">Device.</param>
				private async Task<IDisposable> ExclusiveDeviceLock (IBLEDevice device)
				{
						AsyncLock deviceLock;
						// The unlocked lookup skips the outer lock when the device lock already
						// exists. The repeat inside the lock stops two callers that both missed
						// from both calling Add, which would throw.
						if (!_deviceLocks.TryGetValue(device, out deviceLock))
						{
								using (await _deviceLocksLock.LockAsync()) 
								{
										if (!_deviceLocks.TryGetValue(device, out deviceLock))
										{
												_deviceLocks.Add(device, deviceLock = new AsyncLock());
										}
								}
						}
						// The returned handle holds the device lock until disposed, which Connect
						// does with its using block.
						var result = await deviceLock.LockAsync();
						return result;
				}
		}
}
