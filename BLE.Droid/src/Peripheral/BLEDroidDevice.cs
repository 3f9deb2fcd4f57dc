using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Common.Logging;

namespace BLE.Droid.Peripheral
{
	/// <summary>
	/// A remote device on Android: a BluetoothDevice and, while a connection is wanted, its
	/// BluetoothGatt. GATT operations run one at a time through the manager's queue, and the
	/// manager turns the GATT callbacks into the calls below.
	/// </summary>
	internal class BLEDroidDevice : IBLEDevice
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BLEDroidDevice>();

		/// <summary>
		/// The ATT MTU of a new link.
		/// </summary>
		const uint DefaultMTU = 23;
		const int RSSIReadIntervalInMs = 1000;

		public enum ConnectionMethod
		{
			Auto,
			Direct
		}

		readonly BLEDroidManager _manager;
		internal readonly BluetoothDevice device;
		internal BluetoothGatt gattDevice;

		/// <summary>
		/// The gatt whose discovery filled Services; another gatt (a new link) needs a new one.
		/// </summary>
		BluetoothGatt _servicesOf;
		/// <summary>
		/// The state with no gatt: Discovered (known, as one made from a stored address) until a
		/// gatt of it is closed.
		/// </summary>
		BLEDeviceState _stateWithoutGatt = BLEDeviceState.Discovered;
		BLEDeviceState _reportedState = BLEDeviceState.Disconnected;
		TaskCompletionSource<bool> _discovery;
		TaskCompletionSource<BLEDeviceState> _connected;
		TaskCompletionSource<BLEBondState> _bond;
		readonly Queue<TaskCompletionSource<uint>> _mtuRequests = new Queue<TaskCompletionSource<uint>>();
		RSSINotify _rssiReceived;

		public BLEDroidDevice(BLEDroidManager manager, BluetoothDevice device)
		{
			_manager = manager;
			this.device = device;
			UUID = BLEDroidDeviceAddressConverter.DeviceToUuid(device);
		}

		public event DeviceStateChanged OnDeviceStateChanged;

		public event DeviceBondStateChanged OnDeviceBondStateChanged;

		public event DeviceNameChanged OnDeviceNameChanged;

		/// <summary>
		/// Android reports the RSSI only when asked, so while anyone listens it is read once a
		/// second from a connected device.
		/// </summary>
		public event RSSINotify OnRSSIReceived
		{
			add
			{
				bool first = _rssiReceived == null;
				_rssiReceived += value;
				if (first && _rssiReceived != null)
				{
					ReadRSSIWhileListened();
				}
			}
			remove
			{
				_rssiReceived -= value;
			}
		}

		public string Name => device.Name;

		public Guid UUID { get; }

		public uint MTU { get; private set; } = DefaultMTU;

		/// <summary>
		/// Connected when the system reports the GATT link up; Connecting while a gatt waits for
		/// it; with no gatt Discovered, or Disconnected once a gatt was closed.
		/// </summary>
		public BLEDeviceState State
		{
			get
			{
				if (gattDevice == null)
				{
					return _stateWithoutGatt;
				}
				return _manager._bluetoothManager?.GetConnectionState(device, ProfileType.Gatt) == ProfileState.Connected
					? BLEDeviceState.Connected : BLEDeviceState.Connecting;
			}
		}

		public BLEBondState BondedState
		{
			get
			{
				switch (device.BondState)
				{
					case Bond.Bonded:
						return BLEBondState.Bonded;
					case Bond.Bonding:
						return BLEBondState.Bonding;
					default:
						return BLEBondState.Unbounded;
				}
			}
		}

		public bool ReconnectOnDisconnect { get; set; } = true;

		/// <summary>
		/// How the last Connect asked to connect; reconnects after a lost link use it again.
		/// </summary>
		public ConnectionMethod PreferredConnectionMethod { get; private set; }

		public List<IBLEService> Services { get; private set; } = new List<IBLEService>();

		/// <summary>
		/// Opens a gatt unless one is open, then waits until the link is up, the timeout (ms, -1
		/// for none) runs out or the token is cancelled, and returns the state then.
		/// </summary>
		public async Task<BLEDeviceState> Connect(int timeout = -1, bool autoConnect = true, CancellationToken cancellation = default(CancellationToken))
		{
			PreferredConnectionMethod = autoConnect ? ConnectionMethod.Auto : ConnectionMethod.Direct;
			var connected = _connected ?? (_connected = new TaskCompletionSource<BLEDeviceState>(TaskCreationOptions.RunContinuationsAsynchronously));
			if (gattDevice == null)
			{
				logger.Trace("{0} Connect autoConnect={1}", UUID, autoConnect);
				gattDevice = _manager.Connect(this, autoConnect);
				StateChanged(false);
			}

			if (State != BLEDeviceState.Connected)
			{
				await Task.WhenAny(connected.Task, Task.Delay(timeout, cancellation));
			}
			return State;
		}

		/// <summary>
		/// Drops the device's queued operations, closes the gatt and fails whatever still waits
		/// for an answer over it. Services stay until the next discovery, so late callbacks still
		/// find their characteristic.
		/// </summary>
		public Task<BLEDeviceState> Disconnect()
		{
			logger.Trace("{0} Disconnect", UUID);
			_manager.EmptyQueue(this);
			var gatt = gattDevice;
			gattDevice = null;
			_stateWithoutGatt = BLEDeviceState.Disconnected;
			gatt?.Disconnect();
			gatt?.Close();

			foreach (var characteristic in Services.SelectMany(s => s.Characteristics).OfType<BLEDroidCharacteristics>())
			{
				characteristic.Cancel();
			}
			Take(ref _discovery)?.TrySetException(new BLEDeviceDisconnectedException(this, "Disconnected during service discovery"));
			MTU = DefaultMTU;
			while (FinishMTURequest())
			{
			}
			Take(ref _connected)?.TrySetResult(BLEDeviceState.Disconnected);

			StateChanged(true);
			return Task.FromResult(State);
		}

		/// <summary>
		/// Discovers on the first call over a link (a null or empty list gives all services).
		/// </summary>
		public async Task<List<IBLEService>> DiscoverServices(List<Guid> serviceUUIDs = null)
		{
			if (gattDevice == null || _servicesOf != gattDevice)
			{
				var discovery = _discovery;
				if (discovery == null)
				{
					discovery = _discovery = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
					_manager.DiscoverServices(this);
				}
				await discovery.Task;
			}

			return Services
				.Where(s => serviceUUIDs == null || serviceUUIDs.Count == 0 || serviceUUIDs.Contains(s.UUID))
				.ToList();
		}

		/// <summary>
		/// Android keeps a device's services between links; its hidden refresh drops them, so the
		/// next discovery asks the device again.
		/// </summary>
		public Task RefreshDeviceCache()
		{
			var gatt = gattDevice;
			if (gatt != null)
			{
				gatt.Class.GetDeclaredMethod("refresh").Invoke(gatt);
			}
			_servicesOf = null;
			return Task.CompletedTask;
		}

		public async Task<BLEBondState> CreateBond()
		{
			if (BondedState == BLEBondState.Bonded)
			{
				return BondedState;
			}

			var bond = _bond ?? (_bond = new TaskCompletionSource<BLEBondState>(TaskCreationOptions.RunContinuationsAsynchronously));
			if (BondedState == BLEBondState.Bonding || device.CreateBond())
			{
				await bond.Task;
			}
			return BondedState;
		}

		/// <summary>
		/// Returns the MTU the device agreed to, or the current one when the request could not
		/// be made.
		/// </summary>
		public Task<uint> RequestMTU(uint request)
		{
			var mtu = new TaskCompletionSource<uint>(TaskCreationOptions.RunContinuationsAsynchronously);
			lock (_mtuRequests)
			{
				_mtuRequests.Enqueue(mtu);
			}
			Enqueue(gatt => gatt.RequestMtu((int)request), () => FinishMTURequest(), "RequestMTU");
			return mtu.Task;
		}

		public async Task<IBLEL2CAPChannel> OpenL2CAPChannel(int psm)
		{
			var socket = device.CreateL2capChannel(psm);
			await Task.Run(() => socket.Connect());
			return new BLEDroidL2CapChannel(psm, socket);
		}

		/// <summary>
		/// Queues one GATT operation. The GATT answers an operation it started with one callback,
		/// which moves the queue on. One it did not start (no link, or refused) gets no callback,
		/// so it is failed on the main looper, as a callback would be, and the queue moves on.
		/// </summary>
		internal void Enqueue(Func<BluetoothGatt, bool> operation, Action failed, string name)
		{
			_manager.AddToQueue(this, () => {
				var gatt = gattDevice;
				if (gatt == null || !operation(gatt))
				{
					logger.Trace("{0} {1} not started", UUID, name);
					PostUnanswered(failed, name);
				}
			}, name);
		}

		private void PostUnanswered(Action failed, string name)
		{
			using (Handler mainHandler = new Handler(Looper.MainLooper))
			{
				mainHandler.Post(() => {
					failed();
					_manager.PopAction(this, name);
				});
			}
		}

		internal void DiscoveryDone()
		{
			Services = gattDevice.Services.Select(s => (IBLEService)new BLEDroidService(this, s)).ToList();
			_servicesOf = gattDevice;
			Take(ref _discovery)?.TrySetResult(true);
		}

		/// <summary>
		/// The discovery gets no further answer, so the queue moves on from here.
		/// </summary>
		internal void DiscoveryFailed()
		{
			var discovery = Take(ref _discovery);
			PostUnanswered(() => discovery?.TrySetException(new BLEDeviceException(this, "Service discovery failed")), "DiscoveryFailed");
		}

		/// <summary>
		/// Reads the state again and tells the listeners when it changed, or always when forced.
		/// A waiting Connect is released once the link is up.
		/// </summary>
		internal void StateChanged(bool force)
		{
			var state = State;
			if (state == BLEDeviceState.Connected)
			{
				Take(ref _connected)?.TrySetResult(state);
			}
			if (force || state != _reportedState)
			{
				_reportedState = state;
				OnDeviceStateChanged?.Invoke(this);
			}
		}

		internal void BondedStateUpdated()
		{
			if (BondedState != BLEBondState.Bonding)
			{
				Take(ref _bond)?.TrySetResult(BondedState);
			}
			OnDeviceBondStateChanged?.Invoke(this);
		}

		/// <summary>
		/// Takes the new MTU; true when it answers a request of this device.
		/// </summary>
		internal bool OnMTUResponse(int mtu)
		{
			MTU = (uint)mtu;
			return FinishMTURequest();
		}

		internal void OnRSSI(int rssi)
		{
			_rssiReceived?.Invoke(this, rssi);
		}

		private bool FinishMTURequest()
		{
			TaskCompletionSource<uint> request;
			lock (_mtuRequests)
			{
				if (_mtuRequests.Count == 0)
				{
					return false;
				}
				request = _mtuRequests.Dequeue();
			}
			request.TrySetResult(MTU);
			return true;
		}

		private async void ReadRSSIWhileListened()
		{
			while (_rssiReceived != null)
			{
				if (State == BLEDeviceState.Connected)
				{
					Enqueue(gatt => gatt.ReadRemoteRssi(), () => { }, "ReadRemoteRssi");
				}
				await Task.Delay(RSSIReadIntervalInMs);
			}
		}

		private static T Take<T>(ref T field) where T : class
		{
			return Interlocked.Exchange(ref field, null);
		}
	}
}
