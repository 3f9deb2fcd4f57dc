/*
 * Adapts Android's Bluetooth adapter, LE scanner and GATT callbacks to the library's manager,
 * device and scan abstractions. Devices are cached by a GUID derived from their Bluetooth address,
 * so scan results, retrieved devices and GATT callbacks all resolve to the same BLEDroidDevice.
 * GATT operations run one at a time through a shared action queue: AddToQueue starts an action
 * once it reaches the head, and each GATT completion callback calls PopAction to finish it and
 * start the next. Callbacks post their work to the main looper before touching devices or the
 * queue. Initialize must run before scanning, retrieving or creating devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Common.Logging;
using Java.Lang.Reflect;
using BLE.Droid.Peripheral;

namespace BLE.Droid
{
	/// <summary>
	/// Every connection opened by Connect passes this instance as its callback, so GATT events for
	/// all devices arrive in the overrides below and are told apart by gatt.Device.
	/// </summary>
	internal class BLEDroidManager: BluetoothGattCallback, IBLEManager
	{

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BLEDroidManager>();

		/// <summary>
		/// Set at the start of Initialize, before the service and adapter checks, so it stays true
		/// even when Bluetooth is unavailable; later calls then pass the initialization check while
		/// _bluetoothAdapter is still null.
		/// </summary>
		private bool _initialized = false;
		private Context _context = null;
		internal BluetoothManager _bluetoothManager = null;
		private BluetoothAdapter _bluetoothAdapter = null;
		/// <summary>
		/// IsScanning reports true whenever this is non-null; StopScanning clears it, and so does
		/// OnReceive when the adapter leaves the On state.
		/// </summary>
		private FoundScannedDevice _foundScanCallback = null;
		private BLEDroidScanCallback _scanBack = null;
		/// <summary>
		/// Keyed by the GUID that BLEDroidDeviceAddressConverter derives from the address; entries
		/// are added on first sight and not removed in this class.
		/// </summary>
		private readonly Dictionary<Guid, BLEDroidDevice> _deviceCache = new Dictionary<Guid, BLEDroidDevice>();
		/// <summary>
		/// One advertisement package per device, updated in place by each scan result; StopScanning
		/// clears it so the next scan starts with fresh packages.
		/// </summary>
		private readonly Dictionary<Guid, BLEAdvertisementPackage> _advertisementScanCache = new Dictionary<Guid, BLEAdvertisementPackage>();

		BluetoothServerSocket _bluetoothServerSocket;
		List<Guid> _scanForServices;

		/// <summary>
		/// Raw status value that OnCharacteristicRead treats as an immediate read failure, with no
		/// retry.
		/// </summary>
		const int GATT_WRONG_STATE = 130;

		const bool UseSingleQueue = true;
		/// <summary>
		/// Every action is enqueued both here, per device, and in _singleQueue, which alone decides
		/// the running order across all devices; both are guarded by the lock on _queues.
		/// </summary>
		readonly Dictionary<BLEDroidDevice,ListQueue<BLEDroidAction>> _queues = new Dictionary<BLEDroidDevice, ListQueue<BLEDroidAction>>();
		readonly ListQueue<BLEDroidAction> _singleQueue = new ListQueue<BLEDroidAction>();
		const int _retryMaxCount = 3;
		/// <summary>
		/// One counter for all devices and operations: failed reads, writes and discoveries
		/// decrement it, and any success resets it to _retryMaxCount.
		/// </summary>
		int _retryCount = _retryMaxCount;

		/// <summary>
		/// Only prepares the scan callback; no Bluetooth service is touched until Initialize.
		/// </summary>
		internal BLEDroidManager(Context context):base()
		{
			_context = context;
			CreateScanCallback();
		}

		private void CreateScanCallback()
		{
			_scanBack = new BLEDroidScanCallback(this);
		}

		public BLE.HI.PlatformOS Platform 
		{
			get 
			{
				return BLE.HI.PlatformOS.Android;
			}
		}

		/// <summary>
		/// Called once from Initialize, and only after the adapter has been found; the receiver is
		/// handed this manager, whose OnReceive handles the three actions filtered here.
		/// </summary>
		private void RegisterBroadcastReceivers()
		{
			var filter = new IntentFilter();
			filter.AddAction(BluetoothAdapter.ActionStateChanged);
			filter.AddAction(BluetoothAdapter.ActionConnectionStateChanged);
			filter.AddAction(BluetoothDevice.ActionBondStateChanged);
 
            _context.RegisterReceiver(new BluetoothStateListener(this), filter);
		}

        
        /// <summary>
        /// Dispatches on the intent action: adapter state changes may tear down scanning and
        /// connections before OnStateChanged is raised, connection-state changes are ignored, and
        /// bond changes are forwarded to the device wrapper.
        /// </summary>
        internal async void OnReceive(Context context, Intent intent) {
            logger.Trace("Intent from Bluetooth {0}", intent.Action);
            if (BluetoothAdapter.ActionStateChanged.Equals(intent.Action)) {
                if (State != BLEState.On) {
                    _foundScanCallback = null;
                    // When the adapter is anything but On, devices are disconnected one after
                    // another over a copy of the cache values, so the loop doesn't depend on the
                    // dictionary staying unchanged across the awaits.
                    foreach (var item in new List<BLEDroidDevice>(_deviceCache.Values)) {
                        await item.Disconnect();
                    }
                }
                
                this.OnStateChanged?.Invoke(State);
            }
            else if (BluetoothAdapter.ActionConnectionStateChanged.Equals(intent.Action)) {
            } else if (BluetoothDevice.ActionBondStateChanged.Equals(intent.Action)) {
                // The extra carries the device whose bond changed; its cached wrapper is looked
                // up, or created, on the main thread and told to refresh its bond state.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                logger.Trace("{0} Changed bonding state to {1}", device.Address, device.BondState);

                // Need to post on main thread
                using (Handler mainHandler = new Handler(Looper.MainLooper)) {
                    mainHandler.Post(() => GetCachedBleDroidDevice(device).BondedStateUpdated());
                }
            }
            
        }

		/// <summary>
		/// Chooses the connect call by API level: below 21 the plain three-argument ConnectGatt,
		/// with no transport choice; on 21 and 22 the hidden four-argument connectGatt through
		/// reflection, passing TRANSPORT_LE; from 23 (M) the public overload with
		/// BluetoothTransports.Le. Forcing LE keeps dual-mode devices off the classic transport.
		/// </summary>
		internal BluetoothGatt Connect(BLEDroidDevice device, bool autoConnect = true)
		{
			
			if ((int)Build.VERSION.SdkInt < 21)
			{
				return device.device.ConnectGatt(_context, autoConnect, this);
			}

		    if (Build.VERSION.SdkInt < BuildVersionCodes.M) {
		        Java.Lang.Reflect.Method methodOld = device.device.Class.GetDeclaredMethod("connectGatt", Java.Lang.Class.FromType(typeof(Context)), Java.Lang.Boolean.Type, Java.Lang.Class.FromType(typeof(BluetoothGattCallback)), Java.Lang.Integer.Type);
		        // GetInt(null) reads the static field's value from the BluetoothDevice class.
		        int transportLe = device.device.Class.GetDeclaredField("TRANSPORT_LE").GetInt(null);
		        return (BluetoothGatt)methodOld.Invoke(device.device, _context, autoConnect, this, transportLe);
		    }


		    return device.device.ConnectGatt(_context, autoConnect, this, BluetoothTransports.Le);
		}

		/// <summary>
		/// The connection state is checked when the action reaches the head of the queue, not when
		/// it is queued, because the device may have disconnected while waiting; a successful start
		/// completes later in OnServicesDiscovered.
		/// </summary>
		internal void DiscoverServices(BLEDroidDevice device)
		{
			AddToQueue (device, () => {
				if (device.State == BLEDeviceState.Connected) {
                    logger.Trace ("Start discover services");
					device.gattDevice.DiscoverServices ();
				} else {
                    logger.Trace ("Discover services failed, since we are not connected");
					device.DiscoveryFailed ();
				}
			}, "DiscoverServices");
		}

		public event BLEStateChanged OnStateChanged;

		/// <summary>
		/// Asks the system for GATT-profile devices in any of the four connection states. With a
		/// non-empty filter, a device is kept if its cached UUIDs intersect the filter, or, when it
		/// reports no UUIDs, if IsGNMacOUI matches its address. Every returned device is cached
		/// before filtering, so one with UUIDs {B} under filter {A} is left out of the result but
		/// still cached.
		/// </summary>
		public Task<List<IBLEDevice>> RetrieveDevices(List<Guid> serviceUUIDs)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException("'" + this.GetType().Name + "' has not been initialized. Please call " + this.GetType().Name + ".Initialize() first.");
			}


			List<IBLEDevice> res = new List<IBLEDevice> ();
			var pairedDevices = _bluetoothManager.GetDevicesMatchingConnectionStates (ProfileType.Gatt, new int[]{(int)ProfileState.Disconnected, (int)ProfileState.Connecting, (int)ProfileState.Connected, (int)ProfileState.Disconnecting});
            foreach (var device in pairedDevices) {

				var cachedDevice = GetCachedBleDroidDevice(device);

                // A null filter makes the left side null, which compares false, so null and empty
                // filters both return every device.
                if (serviceUUIDs?.Count > 0) {

                    var uuids = device.GetUuids();
					if (uuids != null) {
						// Platform UUIDs are converted through their string form, so the
						// comparison against the filter uses .NET Guids.
						if ((from pu in uuids 
	                         where serviceUUIDs.Contains (Guid.Parse (pu.Uuid.ToString ()))
	                         select pu.Uuid).Any ()) {

							res.Add (cachedDevice);
						}
					} else if (IsGNMacOUI(device.Address)) {
						res.Add(cachedDevice);
					}

                   
				} else {
					res.Add (cachedDevice);
				}
			}
            
			return Task.FromResult<List<IBLEDevice>> (res);
		}

		/// <summary>
		/// Case-insensitive substring test: the constant matches anywhere in the address string,
		/// not only at its start.
		/// </summary>
		private bool IsGNMacOUI(string bluetoothDeviceMacAddress) {
			return bluetoothDeviceMacAddress.ToUpperInvariant().Contains(GNConstants.GNBluetoothMacOUI.ToUpperInvariant());
		}

		/// <summary>
		/// Repeated calls return at once. If the Bluetooth service or adapter is missing it logs
		/// and returns with _bluetoothAdapter null, so State reports Unknown and no receivers are
		/// registered.
		/// </summary>
		public void Initialize()
		{
			if(_initialized) { return; }
		
			_initialized = true;

			_bluetoothManager = _context.GetSystemService(Context.BluetoothService) as BluetoothManager;
			if (_bluetoothManager == null) {

                logger.Error("Bluetooth is not available on this device");
				return;
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;
			if(_bluetoothAdapter == null) 
			{
                logger.Error("Bluetooth adapter is not available on this device");
				return;
			}

			RegisterBroadcastReceivers ();
		}

		/// <summary>
		/// Any running scan is stopped first, which also clears the advertisement cache. A null
		/// callback leaves scanning stopped. If the LE scanner is null, for example while the
		/// adapter is off, the callback is stored but no scan starts, yet IsScanning reports true.
		/// </summary>
		public void StartScanning(FoundScannedDevice callback, List<Guid> serviceUUIDs)
		{
			if(!_initialized) 
			{
				throw new InvalidOperationException("'" + this.GetType().Name + "' has not been initialized. Please call " + this.GetType().Name + ".Initialize() first.");
			}

			if(_bluetoothAdapter == null) { return; }
		
			if(_foundScanCallback != null) 
			{
				StopScanning();
			}
			
			_foundScanCallback = callback;
			if (_foundScanCallback != null && _bluetoothAdapter.BluetoothLeScanner != null) {
				_scanForServices = serviceUUIDs;
				// The platform scan runs unfiltered; the service filter kept in _scanForServices
				// is applied per result in ShouldScanResultBeDeliveredToCallback.
				_bluetoothAdapter.BluetoothLeScanner.StartScan(_scanBack);
				
			}
		}

		/// <summary>
		/// The null-conditional calls let this run with no adapter or scanner; the callback and
		/// cache are cleared in any case.
		/// </summary>
		public void StopScanning()
		{
			_bluetoothAdapter?.BluetoothLeScanner?.StopScan(_scanBack);
		    _foundScanCallback = null;
            _advertisementScanCache.Clear();
		}

		/// <summary>
		/// Merges each scan record into the device's cached package, so a device reported many
		/// times keeps one package object, then passes it on only if it carries a filtered service.
		/// The callback is null-checked because it may have been cleared by StopScanning.
		/// </summary>
		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord, int advertisementFlags)
		{
			var dev = GetCachedBleDroidDevice (device);
            
			logger.Trace ("OnLeScan {0} {1} record={2}", dev.UUID, rssi, scanRecord);

			BLEAdvertisementPackage package = GetAdvertismentPackageForDevice(dev.UUID);
			package.SetAdvertisementPackage (scanRecord, PackageType.Legacy);
			package.AdvertisementFlags = new BLEAdvertisementFlags (advertisementFlags);


            logger.Trace("OnLeScan requires fast connect: {0}, ShortDeviceID: {1}, IsBondable: {2}", new LogArgumentDeferred(() => new HIAdvertisementPackage(package).ShouldReadFittingData), new LogArgumentDeferred(() => new HIAdvertisementPackage(package).ShortDeviceId), package.AdvertisementFlags.IsBondable);

			if (ShouldScanResultBeDeliveredToCallback(package)) {
			    _foundScanCallback?.Invoke(dev, package, rssi);
			}	
		}

		/// <summary>
		/// Example: with filter {S1, S2} and advertised services {S3, S2}, the loop returns true at
		/// S2; advertised {S3} alone returns false.
		/// </summary>
		private bool ShouldScanResultBeDeliveredToCallback(BLEAdvertisementPackage package) {
			// No filter - allways return true
			if (_scanForServices == null || _scanForServices.Count == 0) {
				return true;
			}

			// check if services uuids is correct
			foreach (Guid service in package.Services) {
				if (_scanForServices.Contains(service)) {
					return true;
				}
			}

			// return false default, wrong service
			return false;
		}

		/// <summary>
		/// Get-or-create, so one package per device lives until StopScanning clears the cache.
		/// </summary>
		private BLEAdvertisementPackage GetAdvertismentPackageForDevice(Guid deviceUUID) {
			BLEAdvertisementPackage package;
			if (!_advertisementScanCache.TryGetValue(deviceUUID, out package)) {
				package = new BLEAdvertisementPackage();
				_advertisementScanCache.Add(deviceUUID, package);
			}
			return package;
		}

		public bool IsScanning
		{
			get 
			{
				return _foundScanCallback != null;
			}
		}

		/// <summary>
		/// Unknown only while no adapter is available; every adapter state other than On, including
		/// the turning-on and turning-off states, maps to Off.
		/// </summary>
		public BLEState State
		{
			get 
			{
				if(_bluetoothAdapter == null) 
				{
					return BLEState.Unknown;
				}else{
					if(_bluetoothAdapter.State == Android.Bluetooth.State.On) {
						return BLEState.On;
					}
					return BLEState.Off;
				}

			}
		}

		/// <summary>
		/// Converts the GUID back to a Bluetooth address, so the result is the same cached instance
		/// that scanning or RetrieveDevices would return for that address.
		/// </summary>
		public IBLEDevice CreateDevice(Guid uuid)
		{
			if (!_initialized) {
				throw new InvalidOperationException ("'" + this.GetType ().Name + 
					"' has not been initialized. Please call " + this.GetType ().Name + ".Initialize() first.");
			}

			BluetoothDevice device = _bluetoothAdapter.GetRemoteDevice(BLEDroidDeviceAddressConverter.GuidToAddress(uuid));
			
			{
				return GetCachedBleDroidDevice (device);
			}

		}

		/// <summary>
		/// Locked because it is called both from GATT callbacks on their own thread, as in
		/// OnCharacteristicRead and OnReadRemoteRssi, and from work posted to the main thread;
		/// without the lock two threads could add the same key.
		/// </summary>
		private BLEDroidDevice GetCachedBleDroidDevice(BluetoothDevice device)
		{
			lock (_deviceCache) {
				Guid uuid = BLEDroidDeviceAddressConverter.DeviceToUuid (device);
				if (!_deviceCache.ContainsKey (uuid)) {
					_deviceCache.Add (uuid, new BLEDroidDevice (this, device));
				}

				return _deviceCache [uuid];
			}
		}

		/// <summary>
		/// Fills the fields from static Build values, so the returned task is already complete;
		/// Version carries the radio firmware version.
		/// </summary>
		public Task<BLEHostInformation> GetHostInformation()
		{
			BLEHostInformation info = new BLEHostInformation 
			{
				HostName = Build.Model,
				OSVersion = Build.VERSION.Release,
				OSSDKVersion = Build.VERSION.Sdk,
				OSBuild = Build.VERSION.Codename,
				Version = Build.RadioVersion
			};

			return Task.FromResult<BLEHostInformation> (info);
		}

		/// <summary>
		/// Each action goes to the tail of both queues. Example: with an empty queue, adding A
		/// gives a count of 1 and A starts; adding B while A runs gives a count of 2 with a started
		/// head, so B only waits until PopAction reaches it.
		/// </summary>
		internal void AddToQueue (BLEDroidDevice device, Action action, string actionName = "Unknown")
		{
			lock (_queues) {

                    logger.Trace ("AddToQueue-------------------->");
                    var droidAction = new BLEDroidAction (device, action, actionName);
                    ListQueue<BLEDroidAction> queue;
                    if (!_queues.TryGetValue (device, out queue)) {
                        queue = new ListQueue<BLEDroidAction> ();
                        _queues.Add (device, queue);
                    }

                    queue.Enqueue (droidAction);
                    _singleQueue.Enqueue (droidAction);
                    logger.Trace ("AddToQueue - Items in queue {0}", _singleQueue.Count);
                    try {
                        // The second test restarts the queue when the head never started, for
                        // instance after EmptyQueue removed the running action of another device.
                        if (_singleQueue.Count == 1 || !_singleQueue.Peek().IsStarted) {
                            _singleQueue.Peek ().Start ();
                            logger.Trace ("AddToQueue - started item {0}", _singleQueue.Peek().ToString());
                        }
                        else if(_singleQueue.Count >0){
                            logger.Trace ("AddToQueue - already running: {0}", _singleQueue.Peek().ToString());
                        }
                    }catch (ArgumentOutOfRangeException ex) {
                        logger.Error ("AddToQueue exception {0}", ex.Message);

                    }
                logger.Trace("<--------------- AddToQueue");

			}
		}
      
		/// <summary>
		/// Completes the head of this device's queue and drops the head of the shared queue. Both
		/// are the same action because only the shared head runs and each action sits in both
		/// queues in the same order. It then starts the next action, whichever device it belongs
		/// to.
		/// </summary>
		internal void PopAction (BLEDroidDevice device, string callingmethod)
		{
			lock (_queues) {
				    logger.Trace("PopAction--------------------> {0}", callingmethod);
                    ListQueue<BLEDroidAction> queue;
                    if (!_queues.TryGetValue (device, out queue)) {
                        queue = new ListQueue<BLEDroidAction> ();
                        _queues.Add (device, queue);
                    }

                    var act = queue.Dequeue ();
                    act?.Completed ();
			        logger.Trace ("Finished action {0}", act);

			        // Dequeued without checking its device, relying on the finished action being
			        // the shared head.
			        _singleQueue.Dequeue ();
			        logger.Trace ("Finished action - Items in queue {0}", _singleQueue.Count);
                    if (_singleQueue.Count > 0) {
                        _singleQueue.Peek().Start ();
                        logger.Trace ("Started: {0}", _singleQueue.Peek().ToString());
                    }
                logger.Trace("<---------------PopAction");
			}
		}

		/// <summary>
		/// Drops every pending action of one device from the shared queue, then starts the new head
		/// if it has not started, so other devices keep going. The per-device queue in _queues is
		/// dropped as well.
		/// </summary>
		internal void EmptyQueue (BLEDroidDevice device)
		{
			lock (_queues) {

				logger.Trace ("Will empty queue for {0}", device.UUID);

				var toDo = from e in _singleQueue
										 where  e.device==device
									   select e;
				logger.Trace ("Got {0} on from queue", toDo.Count());
				_singleQueue.RemoveAll (e => e.device == device);
				_queues.Remove (device);
        
        if (_singleQueue.Count > 0) {
            var top = _singleQueue.Peek ();
            logger.Trace ("Top of queue is {0} == started", top.IsStarted);
            if (!top.IsStarted) {
							top.Start();
						}
        }

			}
		}

		/// <summary>
		/// Matches first the service, then the characteristic within it, by GUID; returns null if
		/// either is unknown to the device or the match isn't a BLEDroidCharacteristics.
		/// </summary>
		private BLEDroidCharacteristics FindCharacteristics (BLEDroidDevice device, BluetoothGattCharacteristic characteristic)
		{
			Guid serviceUUID = Guid.Parse (characteristic.Service.Uuid.ToString ());
			Guid chUUID = Guid.Parse (characteristic.Uuid.ToString ());
			return device.Services.Find (e => e.UUID.Equals (serviceUUID))
                    ?.Characteristics.Find (e => e.UUID.Equals (chUUID)) as BLEDroidCharacteristics;
		}

		/// <summary>
		/// Notifications are not queued actions, so no PopAction here. The value is cloned on the
		/// callback thread so the posted work sees this notification's bytes even if the platform
		/// object's value changes before it runs.
		/// </summary>
		public override void OnCharacteristicChanged (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
			byte [] data = (byte[])characteristic.GetValue().Clone();
			logger.Trace ("{0} OnCharacteristicChanged {1} {2}", gatt.Device.Address, characteristic.Uuid, new LogArgumentDeferred (() => BitConverter.ToString (data)));
			
				// Need to post on main thread
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					var chars = FindCharacteristics (GetCachedBleDroidDevice (gatt.Device), characteristic);
					if (chars != null) {
						chars.Data = data;
					}
				});
			}
		}

		private void ResetRetryCount() {
			_retryCount = _retryMaxCount;
		}


		/// <summary>
		/// Copies the value, or uses an empty array, then resolves the wrapper on the callback
		/// thread. Example with the counter at 3: failures leave it at 2, 1 and 0, each reissuing
		/// the read while the action stays at the head; a fourth failure gives up, so there are
		/// four attempts in all.
		/// </summary>
		public override void OnCharacteristicRead (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			byte [] data = characteristic.GetValue () != null ? (byte[])characteristic.GetValue ().Clone () : new byte [0];
			logger.Trace ("{0} OnCharacteristicRead  {1} {2} {3}", gatt.Device.Address, characteristic.Uuid, status, new LogArgumentDeferred (() => BitConverter.ToString (data)));
            var device = GetCachedBleDroidDevice(gatt.Device);
            var deviceCharacteristics = FindCharacteristics (device, characteristic);

      
            // A failure on an already disconnected device is reported on the main thread and
            // returns without retrying or popping the queue.
            if (device.State == BLEDeviceState.Disconnected && status != GattStatus.Success)
            {
                using (Handler mainHandler = new Handler(Looper.MainLooper))
                {
                    mainHandler.Post(() => deviceCharacteristics?.ReadFailed());
                }
                return;
            }

			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (async () => {
					if (deviceCharacteristics != null) {

                        
						if ( ((int)status) == GATT_WRONG_STATE) {
							deviceCharacteristics.ReadFailed ();
						} else if (status == GattStatus.Success) {
							ResetRetryCount ();
							deviceCharacteristics.ReadCompleted (data);
						} else {
							if (_retryCount > 0) {
								--_retryCount;
								gatt.ReadCharacteristic (characteristic);
								return;
							} else {
								// something is basically wrong with the connection, as we cant read from the device. Try to reset the connection
								deviceCharacteristics.ReadFailed ();
								await device.Disconnect ();
								device.Connect (-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
								return;
							}

						}
					}

					// PopAction runs for every result posted here except a retry, whose own
					// result pops the action later, and a give-up, whose Disconnect has dropped
					// the device's actions and started the next, so the queue always moves on.
					PopAction (device, "OnCharacteristicRead");
				});
			}
		}
		
		/// <summary>
		/// Same path as OnCharacteristicRead, minus the wrong-state branch: success resets the
		/// shared counter and pops the action, a failure reissues the write while the counter
		/// lasts, and when it runs out the write fails and the connection is reset.
		/// </summary>
		public override void OnCharacteristicWrite (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			byte [] characteristicBytes = characteristic.GetValue () != null ? (byte [])characteristic.GetValue ().Clone () : new byte [0];
			logger.Trace ("{0} OnCharacteristicWrite  {1} {2} {3}", gatt.Device.Address, characteristic.Uuid, status, new LogArgumentDeferred (() => BitConverter.ToString (characteristicBytes)));
			var device = GetCachedBleDroidDevice (gatt.Device);
			var deviceCharacteristics = FindCharacteristics (device, characteristic);
            
            
            
      
            if (device.State == BLEDeviceState.Disconnected && status != GattStatus.Success)
            {
                using (Handler mainHandler = new Handler(Looper.MainLooper))
                {
                    mainHandler.Post(() => deviceCharacteristics?.WriteFailed());
                }
                return;
            }
            

            using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (async () => {
					if (deviceCharacteristics != null) {
						logger.Trace("{0} Write {1} with {2}", gatt.Device.Address, characteristic.Uuid, status);
						if (status == GattStatus.Success) {
							ResetRetryCount ();
							deviceCharacteristics.WriteCompleted ();
						} else {
							if (_retryCount > 0) {
								--_retryCount;
								gatt.WriteCharacteristic (characteristic);
								return;
							} else {
								// something is basically wrong with the connection, as we cant write to the device. Try to reset the connection
								deviceCharacteristics.WriteFailed ();
								await device.Disconnect ();
								device.Connect (-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
								return;
							}
						}
					}

					PopAction (device, "OnCharacteristicWrite");
				});
			}
		}
		
		/// <summary>
		/// On every change the device is told it is disconnected before the new state is examined.
		/// On a disconnect it runs Disconnect, waits two seconds and reconnects: without
		/// auto-connect after a connection timeout, otherwise by the device's preferred connection
		/// method.
		/// </summary>
		public override void OnConnectionStateChange (BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{	
			logger.Trace("{0} OnConnectionStateChange GattStatus: {1}, ProfileState: {2}", gatt.Device.Address, status, newState);
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (async () => {

					var device = GetCachedBleDroidDevice (gatt.Device);
					var reconnectState = device.ReconnectOnDisconnect;
                    device.StateChanged(false); //force, as we can recive a firwed state changed ,false = disconnected, but gatt state connected

                    // gatt was disconnected
                    if(newState == 0)
					{
						logger.Trace("{0} Gatt error: {1} {2}", gatt.Device.Address, status, reconnectState);
						await device.Disconnect ();
						await Task.Delay(2000);
						if (status == GattStatus.ConnectionTimedOut)
						{
							await device.Connect(-1, false);
						}
						else
						{
							await device.Connect(-1, device.PreferredConnectionMethod == BLEDroidDevice.ConnectionMethod.Auto);
						}                        
					}	                    
				});
			}
		}
		
		/// <summary>
		/// The status is only logged; the action is popped whatever the outcome, so a failed
		/// descriptor read still lets the queue move on.
		/// </summary>
		public override void OnDescriptorRead (BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
		{
			logger.Trace("{0} OnDescriptorRead {1}", gatt.Device.Address, status);
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					PopAction (GetCachedBleDroidDevice (gatt.Device), "OnDescriptorRead");
				});
			}
		}
		
		/// <summary>
		/// As with reads, the status is only logged and the action is always popped.
		/// </summary>
		public override void OnDescriptorWrite (BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
		{
			logger.Trace("{0} OnDescriptorWrite {1}", gatt.Device.Address, status);
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					PopAction (GetCachedBleDroidDevice (gatt.Device), "OnDescriptorWrite");
				});
			}
		}

		/// <summary>
		/// The action is popped only when OnMTUResponse returns true; otherwise it stays at the
		/// head of the queue.
		/// </summary>
		public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) {
			logger.Trace("{0} OnMtuChanged {1} {2}", gatt.Device.Address, mtu, status);
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					var device = GetCachedBleDroidDevice (gatt.Device);

					if (device.OnMTUResponse(mtu)) {
						PopAction (device, "OnMtuChanged");
					}
				});
			}
		}


		/// <summary>
		/// The device is resolved on the callback thread; the RSSI is delivered and the action
		/// popped on the main thread, with the status only logged.
		/// </summary>
		public override void OnReadRemoteRssi (BluetoothGatt gatt, int rssi, GattStatus status)
		{
            logger.Trace("{0} OnReadRemoteRssi {1} {2}", gatt.Device.Address, rssi, status);
            var device = GetCachedBleDroidDevice(gatt.Device);
		  
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					device.OnRSSI(rssi);
					PopAction (device, "OnReadRemoteRssi");
				});
			}
		}
		
		/// <summary>
		/// Only logs; the queue is not popped here.
		/// </summary>
		public override void OnReliableWriteCompleted (BluetoothGatt gatt, GattStatus status)
		{
			logger.Trace("{0} OnReliableWriteCompleted {1}", gatt.Device.Address, status);
		}

		/// <summary>
		/// The counter is decremented before the status is checked, so discovery retries less than
		/// reads do. From 3: failures leave 2 and 1, each reissuing DiscoverServices with the
		/// action still at the head, and the third failure reaches 0 and calls DiscoveryFailed. If
		/// DiscoveryDone throws, the counter is zeroed so the attempt fails at once.
		/// </summary>
		public override void OnServicesDiscovered (BluetoothGatt gatt, GattStatus status)
		{
            logger.Trace("{0} OnServicesDiscovered {1}", gatt.Device.Address, status);
			var device = GetCachedBleDroidDevice (gatt.Device);
			using (Handler mainHandler = new Handler (Looper.MainLooper)) {
				mainHandler.Post (() => {
					--_retryCount;
					bool discovered = false;
					if (status == GattStatus.Success) {
						try {
							ResetRetryCount ();
							device.DiscoveryDone ();
							PopAction (device, "OnServicesDiscovered");
							discovered = true;
						} catch (Exception e) {
							logger.Error (e, "Exception caught in OnServicesDiscovered");
							_retryCount = 0;		// will cause the discovery to fail
						}
					}

					if (!discovered)
					{   
						if (_retryCount > 0) {
                            gatt.DiscoverServices();
						} else {
							device.DiscoveryFailed ();
						}
					}
				});
			}
		}

		#region IBLEManager implementation

		/// <summary>
		/// Opens an L2CAP server socket, starts a single asynchronous accept and returns the PSM
		/// the system assigned. Each call replaces _bluetoothServerSocket.
		/// </summary>
		public Task<int> PublishL2CAPChannel(bool encryptionRequired)
		{
			OpenL2CapServerSocket();
			WaitForL2CapConnection();
			return Task.FromResult(_bluetoothServerSocket.Psm);
		}

		private void WaitForL2CapConnection()
		{
			// The continuation runs once, so a second incoming connection needs another publish.
			_bluetoothServerSocket.AcceptAsync().ContinueWith(NotifyL2CapConnectionAccepted);
		}

		/// <summary>
		/// Wraps the accepted socket and the listening PSM in a channel and raises
		/// AcceptedL2CAPChannel from the continuation, not from the main looper.
		/// </summary>
		private void NotifyL2CapConnectionAccepted(Task<BluetoothSocket> task)
		{
			BLEDroidL2CapChannel channel = new BLEDroidL2CapChannel(_bluetoothServerSocket.Psm, task.Result);
            AcceptedL2CAPChannel?.Invoke (this, new L2CAPChannelAcceptedArgs (channel));
		}
		
		private void OpenL2CapServerSocket()
		{
			_bluetoothServerSocket = _bluetoothAdapter?.ListenUsingL2capChannel();
		}

		/// <summary>
		/// Closes the socket opened by the latest publish; the psm argument does not pick among
		/// sockets.
		/// </summary>
		public async Task UnpublishL2CAPChannel(int psm)
		{
			_bluetoothServerSocket.Close();
		}
		
		public event EventHandler<L2CAPChannelAcceptedArgs> AcceptedL2CAPChannel;

		public Task PublishService(BLEService service)
		{
			throw new NotImplementedException();
		}

		public Task UnpublishService(BLEService service)
		{
			throw new NotImplementedException();
		}

		public Task StartAdvertising()
		{
			throw new NotImplementedException();
		}

		public Task StopAdvertising()
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
