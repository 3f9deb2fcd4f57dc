// Stand-in for a hearing instrument (a device that can't be had here): one side of a pair, an LE peripheral behind the Android Bluetooth stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Bluetooth;

namespace HearingInstruments
{
    /// <summary>
    /// An instrument of the Palpatine 6 platform with the layout of the app's common GATT
    /// description: the characteristics it lists without a handle are plain GATT
    /// characteristics (device information, side, network and device ids, brand), the others are
    /// reached by handle over the GN service's encrypted command channel once an app holds a
    /// session. Beside them: the GN service's command, notify, version, challenge, security
    /// capabilities and public key characteristics, the LEA service's battery and side, and the
    /// FIT service's protocol configuration (no message integrity check).
    /// </summary>
    public sealed partial class Instrument : BluetoothPeripheral
    {
        private static readonly Guid GNService = Short(0xFEFE);
        private static readonly Guid Command = Vendor(0xB301), NotifyChannel = Vendor(0xB302), Version = Vendor(0xB303), Challenge = Vendor(0xB304), SecurityCapabilities = Vendor(0xB305), PublicKey = Vendor(0xB306);
        private static readonly Guid LeaService = Vendor(0xB000), LeaBattery = Short(0x2A19), LeaSide = Guid.Parse("8D17AC2F-1D54-4742-A49A-EF4B20784EB3");
        private static readonly Guid FitService = Vendor(0xB200), FitProtocolConfig = Vendor(0xB201);
        private static readonly Guid AshaService = Short(0xFDF0), AshaProperties = Guid.Parse("6333651E-C481-4A3E-9169-7C902AAD37BB");

        /// <summary>
        /// The product: P6, top price point, Be project, RIE, rechargeable (size 45) battery, two microphones,
        /// wireless; brand CyveZo (1), receiver configuration high power open (2).
        /// </summary>
        private const uint DeviceId = 0x1D5250;

        private const byte ReadHandles = 4, WriteHandle = 3, ReadBlob = 5, SetNotify = 1, GetNotify = 2;
        private const byte HandleReadout = 3, HandleNotification = 4, BlobReadout = 5, NotificationBitfield = 2, ErrorCode = 8;
        private const byte InvalidHandle = 1, ReadNotPermitted = 2, WriteNotPermitted = 3;

        private readonly object _sync = new object();
        private readonly List<(Guid Service, Guid Characteristic, GattProperty Properties)> _characteristics = new List<(Guid, Guid, GattProperty)>();
        private readonly Dictionary<Guid, byte[]> _plain = new Dictionary<Guid, byte[]>();
        private readonly Settings _settings;
        private readonly TrustedLink _trust;
        private byte[] _subscribed = new byte[16];

        internal Instrument(int pair, bool left) : base($"02:6E:47:00:{pair & 0xFF:X2}:{(left ? 1 : 2):X2}")
        {
            IsLeft = left;
            Name = "RS Be " + (left ? "L" : "R");
            var serial = $"12{pair:D6}{(left ? 1 : 2):D2}";
            FittedBy = (Guid.Parse("a11ce000-0000-4000-8000-000000000001"), Guid.Parse("5704e000-0000-4000-8000-000000000001"), Guid.Parse($"00000000-0000-4000-8000-{pair:D12}"));
            var consent = FittedBy.HcpUser.ToByteArray().Concat(FittedBy.Store.ToByteArray()).Concat(FittedBy.Patient.ToByteArray()).Concat(new byte[24]).ToArray();
            var named = new Dictionary<string, byte[]>
            {
                ["Device name"] = Text(Name),
                ["Manufacturer name"] = Text("CyveZo"),
                ["Model number"] = Text("BE761-DRW"),
                ["Serial number"] = Text(serial),
                ["Hardware revision"] = Text("C4.5"),
                ["Firmware revision"] = Text("1.4.2 C0503"),
                ["Side"] = new[] { (byte)(left ? 0 : 1) },
                ["Own network ID"] = Text(NetworkId(pair, left)),
                ["Other network ID"] = Text(NetworkId(pair, !left)),
                ["Device ID"] = BitConverter.GetBytes(DeviceId),
                ["Brand ID"] = new byte[] { 1, 2 },
                ["Last fitted ID"] = BitConverter.GetBytes(0x5F3A1C00UL + (ulong)pair),
                ["Fitted programs"] = new byte[] { 0xF0, 0, 0, 0 },
                ["Available programs"] = new byte[] { 0xF0, 0, 0, 0 },
                ["Available programs version"] = BitConverter.GetBytes(1),
                ["Program environment IDs"] = new uint[] { 0, 15, 0, 0, 0, 0, 0 }.SelectMany(BitConverter.GetBytes).ToArray(),
                ["Attenuation defaults"] = new byte[] { 170, 170 },
                [Settings.BatteryLevel] = new byte[] { 8 },
                ["HI state"] = new byte[] { 0x80 },
                ["Remote control"] = new byte[] { 1, 1 },
                ["Device options"] = new byte[] { 0xC0, 0 },
                ["Product ID"] = Text("BeRIE45DW"),
                ["Family name"] = Text("Be"),
                [ReceiverDetection] = ReceiverDetectionData(left, FittedReceiver),
                // The fitting software's ids for the wearer's consent, in the word recognition's and
                // audiograms' storage.
                ["Word recognition"] = consent.Take(8).ToArray(),
                ["Audiograms"] = consent.Skip(8).ToArray(),
                // Sound enhancer (noise, speech focus's beam width and band split, wind) in the first three
                // programs with adaptive directionality, the third with the tinnitus sound generator too
                // (nature sound off, so white noise with amplitude modulation, and its high and low pass),
                // by the command ids of the Palpatine 5/6 feature table; none in the telecoil program.
                ["Input mode"] = new byte[] { 10, 10, 10, 0, 0, 0, 0, 0, 0, 0, 0 },
                ["Critical algorithm status"] = new byte[] { 0, 0, 0, 0, 0x80, 0 }.Concat(new byte[16]).ToArray(),
                [Settings.AllStandardFeatures] = new byte[] { 29, 13, 5, 67, 255, 255, 255, 255, 29, 13, 5, 67, 255, 255, 255, 255, 29, 13, 5, 67, 52, 34, 41, 51 }.Concat(Enumerable.Repeat((byte)255, 8)).ToArray(),
            };
            var values = new List<Settings.Value>();
            foreach (var service in Description().Elements("service"))
            {
                var serviceId = Guid.Parse(service.Element("uuid").Value);
                foreach (var c in service.Elements("characteristic"))
                {
                    string name = c.Element("name").Value;
                    var data = named.TryGetValue(name, out var known) ? known : new byte[Number(c, "size")];
                    if (Number(c, "handle") > 0)
                    {
                        values.Add(new Settings.Value { Handle = Number(c, "handle"), Name = name, Readable = Flag(c, "read"), Writable = Flag(c, "write"), Notifying = Flag(c, "notify"), Data = data });
                    }
                    else
                    {
                        Add(serviceId, Guid.Parse(c.Element("uuid").Value), data, GattProperty.Read);
                    }
                }
            }
            _settings = new Settings(values, ("Everyday", 1), ("Restaurant", 1), ("Tinnitus", 1), ("Telecoil", 200));
            _trust = new TrustedLink(Text("HIID" + serial).Concat(new byte[6]).ToArray(), Address.Split(':').Reverse().Select(b => Convert.ToByte(b, 16)).ToArray());
            Add(GNService, Command, null, GattProperty.Write);
            Add(GNService, NotifyChannel, null, GattProperty.Notify);
            Add(GNService, Version, new byte[] { 1 }, GattProperty.Read);
            Add(GNService, Challenge, null, GattProperty.Read | GattProperty.Write);
            Add(GNService, SecurityCapabilities, BitConverter.GetBytes(TrustedLink.Version).Concat(BitConverter.GetBytes(TrustedLink.AppKeyIndex)).Concat(new[] { TrustedLink.BootBond }).ToArray(), GattProperty.Read | GattProperty.Write);
            Add(GNService, PublicKey, _trust.PublicKey, GattProperty.Read);
            Add(LeaService, LeaBattery, null, GattProperty.Read | GattProperty.Notify);
            Add(LeaService, LeaSide, new[] { (byte)(left ? 0 : 1) }, GattProperty.Read);
            Add(FitService, FitProtocolConfig, new byte[] { 0 }, GattProperty.Read);
            // Android's hearing-aid streaming (ASHA): its service, with the read-only properties.
            Add(AshaService, AshaProperties, new byte[17], GattProperty.Read);
        }

        public override string Name { get; }

        public bool IsLeft { get; }

        /// <summary>
        /// The fitting software's ids the instrument keeps for the wearer's consent: the HCP user
        /// and the store that fitted it, and the wearer (one a pair).
        /// </summary>
        public (Guid HcpUser, Guid Store, Guid Patient) FittedBy { get; }

        internal Instrument Partner { get; set; }

        /// <summary>
        /// The current program, 1 for the first.
        /// </summary>
        public int Program
        {
            get { lock (_sync) return _settings.Program + 1; }
        }

        /// <summary>
        /// The microphone attenuation of the current program; 0 is muted.
        /// </summary>
        public int MicrophoneAttenuation
        {
            get { lock (_sync) return _settings.Microphone; }
        }

        /// <summary>
        /// The stream (device input) attenuation of the current program; 0 is muted.
        /// </summary>
        public int StreamAttenuation
        {
            get { lock (_sync) return _settings.Stream; }
        }

        /// <summary>
        /// 1 (empty) to 10 (full).
        /// </summary>
        public int BatteryLevel
        {
            get { lock (_sync) return _settings[Settings.BatteryLevel].Data[0]; }
        }

        internal IReadOnlyCollection<byte> AppIndexes
        {
            get { lock (_sync) return _trust.AppIndexes.ToList(); }
        }

        /// <summary>
        /// Told what the instrument holds (its settings and bonds) each time that changes.
        /// </summary>
        internal Action<Instrument, Held> Kept { get; set; }

        /// <summary>
        /// The instrument holds again what it held before a restart.
        /// </summary>
        internal void TakeFrom(Held held)
        {
            lock (_sync)
            {
                _settings.TakeFrom(held);
                _trust.TakeFrom(held);
            }
        }

        internal void Keep()
        {
            lock (_sync)
            {
                var held = new Held();
                _settings.KeepIn(held);
                _trust.KeepIn(held);
                Kept?.Invoke(this, held);
            }
        }

        /// <summary>
        /// The wearer steps to a program (1 for the first) on this instrument; the other one of the
        /// pair follows, as the two keep their programs in step.
        /// </summary>
        public void SelectProgram(int program)
        {
            Step(program);
            Partner?.Step(program);
        }

        private void Step(int program)
        {
            lock (_sync)
            {
                Changed(_settings.SelectProgram((byte)(program - 1)));
            }
        }

        /// <summary>
        /// The battery runs down (or is charged) to a level of 1 (empty) to 10 (full).
        /// </summary>
        public void SetBatteryLevel(int level)
        {
            lock (_sync)
            {
                var battery = _settings[Settings.BatteryLevel];
                Changed(_settings.Write(battery, new[] { (byte)Math.Max(1, Math.Min(10, level)) }));
                Notify(LeaService, LeaBattery, LeaBatteryStatus());
            }
        }

        /// <summary>
        /// The wearer puts the instrument in its charger (it charges there) or takes it out: the
        /// state's in-charger and charging bits (first bit first: host connected, charging, ..., in charger).
        /// Taken out, it restarts, as a rechargeable instrument starts up when it leaves its charger.
        /// </summary>
        public void SetInCharger(bool inCharger)
        {
            lock (_sync)
            {
                var state = _settings["HI state"];
                var bits = inCharger ? state.Data[0] | 0x44 : state.Data[0] & ~0x44;
                Changed(_settings.Write(state, new[] { (byte)bits }));
            }
            if (!inCharger)
            {
                Restart(false);
            }
        }

        /// <summary>
        /// Fitting software wrote a new fitting (its last fitted id) to the instrument, which then
        /// restarts.
        /// </summary>
        internal void Fit(ulong lastFittedId)
        {
            lock (_sync)
            {
                Changed(_settings.Write(_settings["Last fitted ID"], BitConverter.GetBytes(lastFittedId)));
            }
            Restart(false);
        }

        /// <summary>
        /// The instrument restarts; forgetApps: it was reset, and no app holds a bond with it any
        /// more.
        /// </summary>
        internal void Restart(bool forgetApps)
        {
            lock (_sync)
            {
                if (forgetApps)
                {
                    _trust.Forget();
                    Keep();
                }
            }
            Drop(500);
        }

        /// <summary>
        /// Flags, the GN service, the name, and the GN service data: fitting data to read, and the
        /// short device id.
        /// </summary>
        protected override byte[] ScanRecord
        {
            get
            {
                var name = Text(Name);
                var id = BitConverter.GetBytes(DeviceId);
                return new byte[] { 2, 0x01, 0x06, 3, 0x03, 0xFE, 0xFE, (byte)(name.Length + 1), 0x09 }.Concat(name)
                    .Concat(new byte[] { 10, 0x16, 0xFE, 0xFE, 1, 0x10, 4, 0x11, id[2], id[1], id[0] }).ToArray();
            }
        }

        protected override IEnumerable<(Guid Service, Guid Characteristic, GattProperty Properties)> Characteristics => _characteristics;

        protected override GattStatus Read(Guid service, Guid characteristic, out byte[] value)
        {
            lock (_sync)
            {
                value = characteristic == Challenge ? _trust.Challenge
                    : characteristic == LeaBattery ? LeaBatteryStatus()
                    : _plain.TryGetValue(characteristic, out var data) ? data : null;
                return value == null ? GattStatus.ReadNotPermitted : GattStatus.Success;
            }
        }

        protected override GattStatus Write(Guid service, Guid characteristic, byte[] value)
        {
            lock (_sync)
            {
                if (characteristic == Command)
                {
                    if (_trust.InSession && value?.Length > 0)
                    {
                        Run(_trust.Decrypt(value));
                    }
                }
                else if (characteristic == Challenge)
                {
                    Notify(GNService, NotifyChannel, _trust.Authenticate(value ?? new byte[0], out bool restart));
                    Keep();
                    if (restart)
                    {
                        Task.Delay(300).ContinueWith(_ => Drop(500));
                    }
                }
                else if (characteristic != SecurityCapabilities)
                {
                    return GattStatus.WriteNotPermitted;
                }
                return GattStatus.Success;
            }
        }

        protected override void OnConnected() => EndSession();

        protected override void OnDisconnected() => EndSession();

        private void EndSession()
        {
            lock (_sync)
            {
                _trust.NewLink();
                _subscribed = new byte[16];
            }
        }

        /// <summary>
        /// One command of the channel: subscribe, ask for the subscriptions, write a handle, read
        /// handles, read a long value from an offset. A handle that is not there, or does not
        /// allow it, gets an error record instead.
        /// </summary>
        private void Run(byte[] command)
        {
            switch (command[0])
            {
                case SetNotify:
                    _subscribed = command.Skip(1).Concat(new byte[16]).Take(16).ToArray();
                    break;
                case GetNotify:
                    Send(NotificationBitfield, _subscribed);
                    break;
                case WriteHandle:
                    var written = _settings[command[1]];
                    if (written?.Writable == true)
                    {
                        Changed(_settings.Write(written, command.Skip(2).ToArray()));
                    }
                    else
                    {
                        Send(ErrorCode, Error(WriteHandle, command[1], written));
                    }
                    break;
                case ReadHandles:
                    var read = command.Skip(1).Select(h => (Handle: h, Value: _settings[h])).ToList();
                    Send(HandleReadout, read.Where(r => r.Value?.Readable == true).Select(r => Record(r.Value)).ToArray());
                    Send(ErrorCode, read.Where(r => r.Value?.Readable != true).Select(r => Error(ReadHandles, r.Handle, r.Value)).ToArray());
                    break;
                case ReadBlob:
                    var blob = _settings[command[1]];
                    if (blob?.Readable == true)
                    {
                        Send(BlobReadout, _settings.Read(blob).Skip(command[2] | command[3] << 8).Take(Mtu - 4).ToArray());
                    }
                    else
                    {
                        Send(ErrorCode, Error(ReadHandles, command[1], blob));
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells the app of the changed values that it subscribed to.
        /// </summary>
        private void Changed(IEnumerable<Settings.Value> values)
        {
            Send(HandleNotification, values.Where(v => v.Notifying && Subscribed(v.Handle)).Select(Record).ToArray());
            Keep();
        }

        private bool Subscribed(int handle) => (_subscribed[(handle - 1) / 8] & (0x80 >> ((handle - 1) % 8))) != 0;

        /// <summary>
        /// Handle, length and value.
        /// </summary>
        private byte[] Record(Settings.Value value)
        {
            var data = _settings.Read(value);
            return new[] { (byte)value.Handle, (byte)data.Length }.Concat(data).ToArray();
        }

        private static byte[] Error(byte command, byte handle, Settings.Value value) =>
            new[] { command, handle, value == null ? InvalidHandle : command == WriteHandle ? WriteNotPermitted : ReadNotPermitted };

        /// <summary>
        /// Sends on the notify characteristic, to an app that holds a session: the type in
        /// plain, the rest encrypted for the app, as many notifications as the MTU needs with
        /// no record split (a blob's chunk is sent even when empty: it ends the value).
        /// </summary>
        private void Send(byte type, params byte[][] records)
        {
            if (!_trust.InSession)
            {
                return;
            }
            var chunk = new List<byte>();
            foreach (var record in records)
            {
                if (chunk.Count > 0 && chunk.Count + record.Length > Mtu - 4)
                {
                    Post(type, chunk);
                    chunk.Clear();
                }
                chunk.AddRange(record);
            }
            if (chunk.Count > 0 || type == BlobReadout)
            {
                Post(type, chunk);
            }
        }

        private void Post(byte type, List<byte> payload) =>
            Notify(GNService, NotifyChannel, new[] { type }.Concat(_trust.Encrypt(payload.ToArray())).ToArray());

        /// <summary>
        /// The battery as the LEA service tells it: 1 critical, 5 low, else the level.
        /// </summary>
        private byte[] LeaBatteryStatus()
        {
            int level = _settings[Settings.BatteryLevel].Data[0];
            return new[] { (byte)(level <= 1 ? 1 : level <= 3 ? 5 : level) };
        }

        private void Add(Guid service, Guid characteristic, byte[] value, GattProperty properties)
        {
            _characteristics.Add((service, characteristic, properties));
            if (value != null)
            {
                _plain[characteristic] = value;
            }
        }

        private static XElement Description()
        {
            using (var stream = typeof(Instrument).Assembly.GetManifestResourceStream("CommonServiceDescription.xml"))
            {
                return XDocument.Load(stream).Root;
            }
        }

        private static int Number(XElement characteristic, string name) => int.TryParse(characteristic.Element(name)?.Value, out var n) ? n : 0;

        private static bool Flag(XElement characteristic, string name) => characteristic.Element(name)?.Value == "true";

        private static string NetworkId(int pair, bool left) => $"{pair % 100000:D5}{(left ? 1 : 2):D2}";

        private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

        private static Guid Short(ushort id) => new Guid($"0000{id:X4}-0000-1000-8000-00805F9B34FB");

        private static Guid Vendor(ushort id) => new Guid($"E0262760-08C2-11E1-9073-0E8AC72E{id:X4}");
    }
}
