/*
 * Provides the shared base for an HI platform bound to one BLE device: it tracks connection state,
 * caches property objects by type name and passes characteristic notifications on to registered
 * listeners. InitializePlatform must run first; it stores the device and GATT description and
 * subscribes DeviceConnectionChanged. From then on, that handler re-initializes the platform on
 * each connect and tears it down on each drop, and every State change is raised through
 * OnConnectionStateChanged. connectedEvent is shared by that handler, Disconnected and
 * WaitForConnect, so callers can block until the link is up or the platform is torn down.
 * Subclasses supply data access, property creation, device listener hookup and the reconnect step;
 * the trusted-bond members here only return defaults or throw.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE.GATT;
using BLE.Content;

#endregion

namespace BLE.HI
{
	abstract class BasePlatform : IHIPlatform
	{
		private static readonly Common.Logging.ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<BasePlatform>();

		/// <summary>
		/// Keyed by the property type's FullName, which is how Get&lt;T&gt; and GetProperty look
		/// entries up; filled by InitializeProperty and emptied by Disconnect.
		/// </summary>
		internal Dictionary<string, IHIProperty> properties = new Dictionary<string, IHIProperty>();
		/// <summary>
		/// One list per characteristic UUID. A key exists only while its list is non-empty, and
		/// that is exactly while the subclass device listener for that UUID is registered.
		/// </summary>
		internal Dictionary<Guid, List<DataChanged>> listeners = new Dictionary<Guid, List<DataChanged>>();
		internal IBLEDevice device;
		internal GATTServerDescription serverDescription;
		/// <summary>
		/// Starts unset. It is set when the link is ready and also when Disconnected runs, so
		/// WaitForConnect wakes in both cases; it is reset when a device drop is handled.
		/// </summary>
		internal ManualResetEvent connectedEvent = new ManualResetEvent(false);
		/// <summary>
		/// Set only by Disconnect; once it is true, WaitForConnect throws instead of waiting again.
		/// </summary>
		internal bool disconnectedFromPlatform = false;
		/// <summary>
		/// Makes the drop branches of DeviceConnectionChanged run once per drop; a new connect
		/// clears it.
		/// </summary>
		internal bool disconnectedWasCalled = false;
		internal bool enabled = true;
		internal HIPlatformConnectionState state;
		internal IHIPlatformDebugHook debugHook;
		internal HIInterfaceType interfaceType;

		private OperationQueue<object> operations = new OperationQueue<object>();

		/// <summary>
		/// Service UUIDs probed for direct streaming, each mapped to the OS reported for it by
		/// GetSupportedDirectStreamingPlatformOS.
		/// </summary>
		internal readonly Dictionary<Guid, PlatformOS> DirectStreamToPlatformMapper = new Dictionary<Guid, PlatformOS>
		{
			{GNConstants.ASHAService, PlatformOS.Android},
			{GNConstants.LeaService, PlatformOS.iOS},
		};

		public Common.AsyncLock SecurityBufferLock { get; } = new Common.AsyncLock();

		public OperationQueue<object> Operations
		{
			get
			{
				return this.operations;
			}
		}

		public bool UseQueue
		{
			get;
			set;
		}

		public abstract Task<byte[]> GetData (Guid uuid);

		public abstract Task SetData (Guid uuid, byte[] data);

		public abstract Task Read (IHIProperty[] properties, HIProgressReading progress = null);

		public abstract Task AddChangeListeners (IHIProperty[] properties, PropertyChanged changeListeners);

		public virtual IHIPlatformDebugHook DebugHook
		{
			get
			{
				return this.debugHook;
			}
			set
			{
				this.debugHook = value;
			}
		}

		public HIInterfaceType InterfaceType
		{
			get
			{
				return this.interfaceType;
			}
			set
			{
				this.interfaceType = value;
			}
		}

		/// <summary>
		/// True once InitializePlatform has stored a device; nothing here sets the device back to
		/// null, so a second InitializePlatform call throws.
		/// </summary>
		public bool IsInitialized
		{
			get
			{
				return this.device != null;
			}
		}

		public virtual async Task InitializePlatform (IBLEDevice device, GATTServerDescription serverDescription)
		{
			State = HIPlatformConnectionState.Connecting;
			TrustedBondMethod = HIPlatformTrustedBondMethod.None;
			TrustedBondStarted = DateTime.MinValue;
			disconnectedFromPlatform = false;

			// The state fields above are assigned before this check, so they change (and State
			// notifies) even on a call that then throws.
			if (IsInitialized)
				throw new PlatformAlreadyInitializedException ();

			this.device = device;
			this.serverDescription = serverDescription;
			// Subscribed before the connected check, so later connects and drops reach
			// DeviceConnectionChanged even if the device is not connected yet.
			this.device.OnDeviceStateChanged += DeviceConnectionChanged;

			if (this.device.State == BLEDeviceState.Connected)
			{
				await this.device.RequestMTU(GNConstants.NormalMTU);
				// Set before ReInitializeAfterReconnect so WaitForConnect callers are released as
				// soon as the link is up.
				this.connectedEvent.Set();
				try {
					await ReInitializeAfterReconnect ();

					// Moves on only if reinitialization left State at Connecting; a state set
					// meanwhile, such as Disconnected from a drop, is kept. A drop during
					// reinitialization is swallowed here.
					if (State == HIPlatformConnectionState.Connecting)
					{
						State = InitialConnectedState;
					}
				} catch (BLEDeviceDisconnectedException) { }
			}

		}

		internal abstract Task InitializeProperty (string name, bool create = true, bool force = false);

		internal abstract void AddDeviceListener (Guid uuid);

		internal abstract void RemoveDeviceListener (Guid uuid);

		internal abstract Task ReInitializeAfterReconnect ();

		public IBLEDevice Device
		{
			get
			{
				return device;
			}
		}

		public GATTServerDescription ServerDescription
		{
			get
			{
				return serverDescription;
			}
		}

		public virtual TrustedBondInformation? CurrentTrustedBondInformation
		{
			get
			{
				return null;
			}
		}

		public virtual bool InTrustedBondCreation
		{
			get
			{
				return false;
			}
		}

		public virtual bool MICEnabled
		{
			get
			{
				return false;
			}
		}

		public virtual bool UseMICIfPossible
		{
			get;
			set;
		}

		async void DeviceConnectionChanged (IBLEDevice device)
		{
			if (this.enabled && device.State == BLEDeviceState.Connected)
			{
				// ok device is connected, try and enable this platform
				this.disconnectedWasCalled = false;
				try
				{
					if (device.BondedState == BLEBondState.Bonded && GNConstants.PostConnectDelayInMs > 0) {
						// dual-connect bug - delay actions while the system manages to bond.
						logger.Trace("{0} Delaying ServiceDiscover/MTU request", device.UUID);
						await Task.Delay(GNConstants.PostConnectDelayInMs);
					}
					// In WaitingForBoot, reinitialization and the state change are skipped, but
					// connectedEvent is still set below.
					if (State != HIPlatformConnectionState.WaitingForBoot) {
							State = HIPlatformConnectionState.Connecting;
					await ReInitializeAfterReconnect();

					if (State == HIPlatformConnectionState.Connecting)
					{
						if(this.InitialConnectedState == HIPlatformConnectionState.TrustedConnected) // ok we we don't know for sure - so we add a delay here, just to be sure that the device have been bonded and encrypted
						{
							await Task.Delay(2000);
						}
						State = InitialConnectedState;
					}
					}
					
					// allow people to wait for device to properly connect ...
					this.connectedEvent.Set();
				}
				catch (BLEDeviceException e)
				{
					// device was disconnected while initializing
					logger.Error(e, "Device was disconnected while initializing");
				}
				// Runs even when initialization failed with BLEDeviceException; a failure of this
				// request on a disconnected device is logged.
				try
				{
					await this.device.RequestMTU(GNConstants.NormalMTU);
				}
				catch (BLEDeviceException e)
				{
					logger.Error(e, "MTU request failed");
				}
			}
			else if (this.enabled && device.State == BLEDeviceState.Disconnected)
			{
				// previousState is captured before Disconnected(), which itself sets State to
				// Disconnected. A platform in WaitingForBoot thus notifies Disconnected and then
				// WaitingForBoot again, while any other state ends at Disconnected.
				if (!this.disconnectedWasCalled)
				{
					this.disconnectedWasCalled = true;
					HIPlatformConnectionState previousState = State;
					Disconnected ();
					this.connectedEvent.Reset();
					State = previousState == HIPlatformConnectionState.WaitingForBoot ? previousState : HIPlatformConnectionState.Disconnected;
				}
			}
			else
			{
				// Reached when the platform is disabled or the device is in any other state (a
				// dropped link still held reads Connecting); after Disconnected the state is set
				// back to Connecting, not Disconnected, and WaitingForBoot is kept.
				if (!this.disconnectedWasCalled)
				{
					this.disconnectedWasCalled = true;
					HIPlatformConnectionState previousState = State;
					Disconnected();
					this.connectedEvent.Reset();
					State = previousState == HIPlatformConnectionState.WaitingForBoot ? previousState : HIPlatformConnectionState.Connecting;
				}
			}
		}

		internal async Task WaitForConnect ()
		{
			// Blocks a thread pool thread on the event. On each wake the loop ends if the platform
			// is disabled, torn down or the device reports Connected; otherwise it waits again.
			await Task.Run ((Action)delegate {
				do
				{
					this.connectedEvent.WaitOne ();
				}
				while (this.enabled && !this.disconnectedFromPlatform && this.device.State != BLEDeviceState.Connected);
			});

			// still valid?
			if (this.disconnectedFromPlatform)
				throw new BLEDeviceDisconnectedException (this.device);
		}

		public bool HasSupport (Guid uuid)
		{
			return serverDescription.LookupCharacteristicsByUUID (uuid) != null;
		}

		public void AddListener (Guid uuid, DataChanged listener)
		{
			if (!HasSupport (uuid))
				throw new HIUnsupportedException (device);

			// The first listener for a UUID creates its list and registers the device listener;
			// later ones only join the list.
			if (!listeners.ContainsKey (uuid))
			{
				listeners.Add (uuid, new List<DataChanged> ());
				AddDeviceListener (uuid);
			}

			listeners [uuid].Add (listener);
		}

		public void RemoveListener (Guid uuid, DataChanged listener)
		{
			// Unknown UUIDs and listeners not in the list are ignored silently. Removing the last
			// listener drops the key and unregisters the device listener.
			if (!HasSupport (uuid) || !listeners.ContainsKey (uuid))
				return;

			List<DataChanged> l = listeners [uuid];

			if (!l.Contains (listener))
				return;

			l.Remove (listener);

			if (l.Count == 0)
			{
				listeners.Remove (uuid);
				RemoveDeviceListener (uuid);
			}
		}

		internal void CharacteristicChanged (IBLECharacteristics characteristics)
		{
			if (!this.listeners.ContainsKey (characteristics.UUID))
				return;

			// A copy is iterated so a listener can add or remove itself during the callback
			// without breaking the enumeration.
			foreach (DataChanged d in this.listeners [characteristics.UUID].ToArray ())
			{
				d (characteristics.UUID, characteristics.Data);
			}
		}

		/* get a property from the platform */
		public async Task<T> Get<T> () where T : IHIProperty
		{
			string name = typeof (T).FullName;

			if (this.properties.ContainsKey (name))
				return (T)this.properties [name];

			// On a cache miss, InitializeProperty is given the type name; if the dictionary still
			// has no entry afterwards, default(T) (null for reference types) is returned.
			await this.InitializeProperty (name);

			if (this.properties.ContainsKey (name))
				return (T)this.properties [name];

			return default (T);
		}

		/* get a property from the platform */
		public async Task<IHIProperty> GetProperty (Type property)
		{
			string name = property.FullName;

			if (this.properties.ContainsKey (name))
				return this.properties [name];

			await this.InitializeProperty (name);

			if (this.properties.ContainsKey (name))
				return this.properties [name];

			return null;
		}

		/* events */
		public event ConnectionStateChanged OnConnectionStateChanged;
		public event TrustedConnectionLost OnLostTrustedConnection;
		public event MessageIntegrityCheckError OnMessageIntegrityCheckError;

		internal virtual IHIProperty CreateProperty (GATTCharacteristic gc)
		{
			// The characteristic's AssemblyName is resolved as a type name; if it does not
			// resolve, null is returned, otherwise Activator needs a public parameterless
			// constructor.
			Type t = Type.GetType(gc.AssemblyName);
			if(t != null)
			{
				return (IHIProperty)Activator.CreateInstance(t);
			}
			return null;
		}

		internal void NotifyConnectionStateChanged ()
		{
			var o = OnConnectionStateChanged;

			if (o != null)
				o (this, State);
		}

		internal void NotifyLostTrustedConnection ()
		{
			var o = OnLostTrustedConnection;

			if (o != null)
			{
				o (this);
			}
		}
		public HIPlatformConnectionState State
		{
			get
			{
				return state;
			}
			internal set
			{
				// Notifies only on an actual change, so assigning the current state again raises
				// no event.
				if (state != value)
				{
					state = value;
					NotifyConnectionStateChanged ();
				}
			}
		}

		internal virtual void Disconnect ()
		{
			// Properties are told first, while they are still in the dictionary, because it is
			// cleared a few steps later.
			foreach (IHIProperty hip in properties.Values)
			{
				if (hip is PlatformProperty)
					((PlatformProperty)hip).Disconnected();
			}
			disconnectedFromPlatform = true;
			// Unsubscribed before device.Disconnect, so the resulting device state change no
			// longer reaches DeviceConnectionChanged.
			device.OnDeviceStateChanged -= DeviceConnectionChanged;
			device.Disconnect ();
			properties.Clear ();
			listeners.Clear ();
			UseQueue = false;
			State = HIPlatformConnectionState.Disconnected;
			// Wakes WaitForConnect waiters, which see disconnectedFromPlatform and throw. Its
			// State change raises nothing, since State is already Disconnected, and its property
			// loop finds none because properties were cleared.
			Disconnected ();
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					enabled = value;
					if (enabled)
					{
						this.device.OnDeviceStateChanged += DeviceConnectionChanged;
					}
					else
					{
						this.device.OnDeviceStateChanged -= DeviceConnectionChanged;
					}
					// Runs the handler once with the current device state. Enabling while
					// connected re-initializes at once; disabling always falls into the final
					// branch, ending in Connecting unless the platform was in WaitingForBoot.
					DeviceConnectionChanged(device);
				}
			}
		}

		public virtual Task DisablePlatform ()
		{
			Enabled = false;
			return Task.FromResult<object> (null);
		}

		public virtual Task ResumePlatform ()
		{
			Enabled = true;
			return Task.FromResult<object> (null);
		}
		public HIPlatformTrustedBondMethod TrustedBondMethod
		{
			get;
			internal set;
		}

		public virtual Task<uint> GetPasscodeAttemptsLeft ()
		{
			// Base defaults: zero passcode attempts, Normal battery; the trusted-bond creators
			// below throw unless a subclass overrides them.
			return Task.FromResult (0u);
		}

		public virtual Task<HIPlatformBatteryLevel> GetBatteryLevel ()
		{
			return Task.FromResult (HIPlatformBatteryLevel.Normal);
		}

		public virtual Task<TrustedBondInformation> CreateTrustedBondUsingBoot (CancellationToken cancellationToken)
		{
			throw new CannotCreateTrustedBondException (device);
		}

		public virtual Task CreateTrustedBondForDFU ()
		{
			throw new CannotCreateTrustedBondException (device);
		}

		public virtual Task<TrustedBondInformation> CreateTrustedBondUsingPasscode (string passcode)
		{
			throw new CannotCreateTrustedBondException (device);
		}

		/// <summary>
		/// Not virtual; it completes at once without doing anything.
		/// </summary>
		public Task CancelCreateTrustedBond ()
		{
			return Task.FromResult<object> (null);
		}

		public virtual Task EstablishTrustedBond (TrustedBondInformation information)
		{
			throw new CannotCreateTrustedBondException (device);
		}

		public DateTime TrustedBondStarted
		{
			get;
			internal set;
		}

		// we get a disconnected event on platform, but have not disconnected our self
		internal virtual void Disconnected ()
		{
			// The event is set first so blocked waiters re-check their conditions while the state
			// changes.
			connectedEvent.Set ();
			State = HIPlatformConnectionState.Disconnected;
			foreach (IHIProperty hip in properties.Values)
			{
				if (hip is PlatformProperty)
					((PlatformProperty)hip).DeviceDisconnected();
			}
		}

		internal virtual HIPlatformConnectionState InitialConnectedState
		{
			get
			{
				// Target state after a successful connect; TrustedConnected here also makes
				// DeviceConnectionChanged wait 2000 ms before entering it.
				return HIPlatformConnectionState.TrustedConnected;
			}
		}

		public virtual async Task<HIContent> ReadoutAllSettings()
		{
			GATTServerDescription gsd = ServerDescription;
			HIContent c = new HIContent();
			// Every service is added even when none of its characteristics yields a property, so
			// empty services still appear in the result.
			foreach(GATTServiceDescription s in gsd.Services)
			{
				ServiceContent ic = new ServiceContent();
				ic.Name = s.Name;
				ic.UUID = s.UUID;
				c.Services.Add(ic);
				foreach(GATTCharacteristic gc in s.Characteristics)
				{
					// Type.GetType returns null for an unresolvable RefName; such characteristics
					// are skipped.
					Type propertyType = Type.GetType(gc.RefName);
					// GetProperty may initialize the property on demand, so this readout can
					// populate the property cache as a side effect.
					IHIProperty p = propertyType != null ? await GetProperty(propertyType) : null;
					if(p != null)
					{
						if(p.Readable) await p.Read();
						PropertyContent pc = new PropertyContent();
						pc.Name = gc.Name;
						pc.Handle = gc.Handle;
						pc.UUID = gc.UUID;
						pc.Value = p.Data;
						pc.Content = p.ToString();
						ic.Properties.Add(pc);
					}
				}
			}
			return c;
		}

		#region Getting supported platform OS for direct streaming.

		/// <summary>
		/// Gets list of supported platform OS.
		/// </summary>
		public async Task<IEnumerable<PlatformOS>> GetSupportedDirectStreamingPlatformOS()
		{
			// Only the mapped service UUIDs are requested; a null result means no match and gives
			// an empty list.
			var servicesFound = await device.DiscoverServices(DirectStreamToPlatformMapper.Keys.ToList());

			if (servicesFound == null)
			{
				return new List<PlatformOS>();
			}

			// The filter drops any other services the discovery returns. The query is lazy, so it
			// is evaluated each time the caller enumerates it.
			return servicesFound
					.Where(x=> DirectStreamToPlatformMapper.ContainsKey(x.UUID))
					.Select(x => DirectStreamToPlatformMapper[x.UUID]);
		}

		public async Task<bool> IsAshaStreamingSupported()
		{
			var servicesFound = await device.DiscoverServices(new List<Guid> { GNConstants.ASHAService });

			// A null discovery result counts as not supported.
			return servicesFound != null && servicesFound.Any(x => x.UUID == GNConstants.ASHAService);
		}
		#endregion
	}
}
