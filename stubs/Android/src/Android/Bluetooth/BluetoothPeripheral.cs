// Stand-in for Mono.Android (not served): the far side of the Bluetooth radio, a remote LE device in range (no Android type; the host puts devices here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// A device that the stand-in's radio reaches by its address once the host attaches it: it
    /// advertises, takes GATT links and answers their operations from its own state. Everything
    /// the devices send (answers, notifications, link changes) goes out in order on the radio's
    /// own thread, as Android's Bluetooth thread delivers GATT callbacks.
    /// </summary>
    public abstract class BluetoothPeripheral
    {
        private static readonly Dictionary<string, BluetoothPeripheral> Attached = new Dictionary<string, BluetoothPeripheral>(StringComparer.OrdinalIgnoreCase);
        private static readonly Guid ClientConfiguration = Guid.Parse("00002902-0000-1000-8000-00805f9b34fb");
        private static readonly Lazy<BlockingCollection<Action>> Air = new Lazy<BlockingCollection<Action>>(Radio);

        private readonly List<BluetoothGatt> _links = new List<BluetoothGatt>();
        private bool _onAir;

        protected BluetoothPeripheral(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public abstract string Name { get; }

        /// <summary>
        /// What the device advertises, as a scan result carries it.
        /// </summary>
        protected internal abstract byte[] ScanRecord { get; }

        /// <summary>
        /// The services, each with its characteristics and their properties.
        /// </summary>
        protected internal abstract IEnumerable<(Guid Service, Guid Characteristic, GattProperty Properties)> Characteristics { get; }

        public int Rssi { get; set; } = -50;

        /// <summary>
        /// Whether the device is in range: taken out, its links drop and scans no longer hear it
        /// (as when the wearer walks off); put back, the links that wait come up.
        /// </summary>
        public bool InRange
        {
            get { lock (_links) return _onAir; }
            set
            {
                if (value)
                {
                    OnAir(true);
                }
                else
                {
                    Drop();
                }
            }
        }

        public Bond BondState { get; private set; } = Bond.None;

        /// <summary>
        /// The ATT MTU of the current link: 23 until the phone asks for more, at most 247.
        /// </summary>
        protected int Mtu { get; private set; } = 23;

        internal ProfileState ConnectionState
        {
            get { lock (_links) return _links.Any(l => l.Up) ? ProfileState.Connected : ProfileState.Disconnected; }
        }

        internal static BluetoothPeripheral Find(string address)
        {
            lock (Attached)
            {
                return Attached.TryGetValue(address, out var peripheral) ? peripheral : null;
            }
        }

        internal static List<BluetoothPeripheral> All()
        {
            lock (Attached)
            {
                return Attached.Values.ToList();
            }
        }

        /// <summary>
        /// Brings the device into range; bonded: it was paired in the phone's Bluetooth settings.
        /// </summary>
        public void Attach(bool bonded)
        {
            lock (Attached)
            {
                Attached[Address] = this;
            }
            BondState = bonded ? Bond.Bonded : Bond.None;
            OnAir(true);
        }

        /// <summary>
        /// Takes the device out of range for good: its links drop and the phone forgets it.
        /// </summary>
        public void Detach()
        {
            Drop();
            lock (Attached)
            {
                Attached.Remove(Address);
            }
        }

        /// <summary>
        /// The device drops its links; it comes back into range after offAir (as after a restart),
        /// or not at all for a negative time.
        /// </summary>
        protected void Drop(int offAirMs = -1)
        {
            List<BluetoothGatt> links;
            lock (_links)
            {
                _onAir = false;
                links = _links.Where(l => l.Up).ToList();
                _links.RemoveAll(l => l.Up);
                links.ForEach(l => l.Up = false);
            }
            Send(() => {
                foreach (var link in links.Where(l => !l.Closed))
                {
                    link.Callback?.OnConnectionStateChange(link, (GattStatus)19, ProfileState.Disconnected); // 19: the device ended the link
                }
            });
            if (links.Count > 0)
            {
                Send(OnDisconnected);
            }
            if (offAirMs >= 0)
            {
                Task.Delay(offAirMs).ContinueWith(_ => OnAir(true));
            }
        }

        /// <summary>
        /// Sends a notification to every link that switched it on.
        /// </summary>
        protected void Notify(Guid service, Guid characteristic, byte[] value)
        {
            Send(() => {
                foreach (var link in Links())
                {
                    var target = link.Services.FirstOrDefault(s => Is(s.Uuid, service))?.Characteristics.FirstOrDefault(c => Is(c.Uuid, characteristic));
                    if (target != null && target.GetDescriptor(UUID.FromString(ClientConfiguration.ToString()))?.Value?.FirstOrDefault() > 0)
                    {
                        target.Value = (byte[])value.Clone();
                        link.Callback?.OnCharacteristicChanged(link, target);
                    }
                }
            });
        }

        /// <summary>
        /// A link came up when there was none.
        /// </summary>
        protected virtual void OnConnected()
        {
        }

        /// <summary>
        /// The last link went down.
        /// </summary>
        protected virtual void OnDisconnected()
        {
        }

        protected internal abstract GattStatus Read(Guid service, Guid characteristic, out byte[] value);

        protected internal abstract GattStatus Write(Guid service, Guid characteristic, byte[] value);

        internal void SetBond(BluetoothDevice device, Bond state)
        {
            BondState = state;
            Application.Context.SendBroadcast(new Intent(BluetoothDevice.ActionBondStateChanged).PutExtra(BluetoothDevice.ExtraDevice, device));
        }

        /// <summary>
        /// A new link waits until the device is in range.
        /// </summary>
        internal void Open(BluetoothGatt link)
        {
            lock (_links)
            {
                _links.Add(link);
            }
            OnAir(_onAir);
        }

        /// <summary>
        /// The phone ends a link (or its wait): one that was up hears so unless it is closed by
        /// then.
        /// </summary>
        internal void Close(BluetoothGatt link)
        {
            bool wasUp, last;
            lock (_links)
            {
                wasUp = link.Up;
                link.Up = false;
                _links.Remove(link);
                last = wasUp && !_links.Any(l => l.Up);
            }
            if (wasUp)
            {
                Send(() => {
                    if (!link.Closed)
                    {
                        link.Callback?.OnConnectionStateChange(link, GattStatus.Success, ProfileState.Disconnected);
                    }
                });
            }
            if (last)
            {
                Send(OnDisconnected);
            }
        }

        /// <summary>
        /// Runs one GATT operation of a link: false when the link is down, else its one answer
        /// follows.
        /// </summary>
        internal bool Operate(BluetoothGatt link, Action answer)
        {
            if (!link.Up)
            {
                return false;
            }
            Send(() => {
                if (link.Up)
                {
                    answer();
                }
            });
            return true;
        }

        internal void Discovered(BluetoothGatt link)
        {
            link.Services.Clear();
            foreach (var group in Characteristics.GroupBy(c => c.Service))
            {
                var service = new BluetoothGattService(UUID.FromString(group.Key.ToString()));
                foreach (var c in group)
                {
                    var characteristic = new BluetoothGattCharacteristic(service, UUID.FromString(c.Characteristic.ToString())) { Properties = c.Properties };
                    if (c.Properties.HasFlag(GattProperty.Notify))
                    {
                        characteristic.Descriptors.Add(new BluetoothGattDescriptor(UUID.FromString(ClientConfiguration.ToString())));
                    }
                    service.Characteristics.Add(characteristic);
                }
                link.Services.Add(service);
            }
        }

        internal int AgreeMtu(int mtu) => Mtu = Math.Max(23, Math.Min(mtu, 247));

        internal IEnumerable<Guid> ServiceUuids => Characteristics.Select(c => c.Service).Distinct();

        internal static Guid Id(UUID uuid) => Guid.Parse(uuid.ToString());

        private static bool Is(UUID uuid, Guid id) => Id(uuid) == id;

        private List<BluetoothGatt> Links()
        {
            lock (_links)
            {
                return _links.Where(l => l.Up && !l.Closed).ToList();
            }
        }

        /// <summary>
        /// In range: every link that waits comes up.
        /// </summary>
        private void OnAir(bool onAir)
        {
            List<BluetoothGatt> waiting;
            bool first;
            lock (_links)
            {
                _onAir = onAir;
                if (!onAir)
                {
                    return;
                }
                first = !_links.Any(l => l.Up);
                waiting = _links.Where(l => !l.Up && !l.Closed).ToList();
                waiting.ForEach(l => l.Up = true);
            }
            if (waiting.Count == 0)
            {
                return;
            }
            if (first)
            {
                Mtu = 23;
                Send(OnConnected);
            }
            Send(() => waiting.ForEach(l => l.Callback?.OnConnectionStateChange(l, GattStatus.Success, ProfileState.Connected)));
        }

        private static void Send(Action action) => Air.Value.Add(action);

        private static BlockingCollection<Action> Radio()
        {
            var air = new BlockingCollection<Action>();
            new Thread(() => {
                foreach (var action in air.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Bluetooth: " + e);
                    }
                }
            }) { IsBackground = true, Name = "bluetooth" }.Start();
            return air;
        }
    }
}
