// Stand-in for a hearing instrument (a device): the values it keeps behind its command channel, by handle, and what a write or its own change does to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HearingInstruments
{
    /// <summary>
    /// One value per handle, as the GATT description lists them: a write keeps what is written.
    /// Some follow the programs: the program name and category are those of the program the
    /// name selector points at, the microphone and stream attenuations are <c>[program,
    /// attenuation]</c> of the current program (a write sets the named program's), and a change of
    /// program changes them too; a challenge written to the cloud login is answered there. The
    /// standard features and the gain data are those of the current program, kept in its part
    /// of all programs' standard features and gain data.
    /// </summary>
    internal sealed class Settings
    {
        public const string CurrentProgram = "Current active program";
        public const string MicrophoneAttenuation = "Microphone attenuation";
        public const string StreamAttenuation = "Stream attenuation";
        public const string ProgramSelector = "Program name selector";
        public const string ProgramName = "Program name";
        public const string ProgramCategory = "Program category";
        public const string BatteryLevel = "Battery level";
        public const string ActivityLog = "Activity data log";
        public const string HistoryRecord = "Device history record";
        public const string CloudLogin = "Cloud login";
        public const string AllStandardFeatures = "All standard features";
        public const string AllGainData = "All gain data";

        /// <summary>
        /// The values of the current program, by the name of all programs' value and the size of
        /// each program's part in it.
        /// </summary>
        private static readonly Dictionary<string, (string All, int Size)> ProgramParts = new Dictionary<string, (string, int)>
        {
            ["Standard features"] = (AllStandardFeatures, 8),
            ["Gain data"] = (AllGainData, 12),
        };

        private const int Programs = 11;

        private readonly Dictionary<int, Value> _handles;
        private readonly string[] _names = new string[Programs];
        private readonly byte[] _categories = Enumerable.Repeat((byte)1, Programs).ToArray();
        private readonly byte[] _microphone = Enumerable.Repeat((byte)170, Programs).ToArray();
        private readonly byte[] _stream = Enumerable.Repeat((byte)170, Programs).ToArray();
        private readonly TimeSpan[] _worn = new TimeSpan[Programs];
        private readonly DateTime _on = DateTime.UtcNow;
        private DateTime _since = DateTime.UtcNow;
        private byte _selector;
        private byte _program;

        /// <summary>
        /// The values, and the fitted programs' names and categories (1: no device; 200: the
        /// telecoil, a device input with a volume of its own).
        /// </summary>
        public Settings(IEnumerable<Value> values, params (string Name, byte Category)[] programs)
        {
            _handles = values.ToDictionary(v => v.Handle);
            for (var i = 0; i < programs.Length; i++)
            {
                (_names[i], _categories[i]) = programs[i];
            }
        }

        public byte Program => _program;

        public byte Microphone => _microphone[_program];

        public byte Stream => _stream[_program];

        public Value this[int handle] => _handles.TryGetValue(handle, out var value) ? value : null;

        public Value this[string name] => _handles.Values.Single(v => v.Name == name);

        public byte[] Read(Value value)
        {
            switch (value.Name)
            {
                case CurrentProgram:
                    return new[] { _program };
                case MicrophoneAttenuation:
                    return new[] { _program, _microphone[_program] };
                case StreamAttenuation:
                    return new[] { _program, _stream[_program] };
                case ProgramName:
                    return Encoding.UTF8.GetBytes((_names[_selector] ?? "") + "\0");
                case ProgramCategory:
                    return new[] { _categories[_selector] };
                default:
                    return ProgramParts.ContainsKey(value.Name) ? Part(value.Name).ToArray() : value.Data;
            }
        }

        /// <summary>
        /// Keeps a write; the values it changed (the written one first) are returned.
        /// </summary>
        public IEnumerable<Value> Write(Value value, byte[] data)
        {
            switch (value.Name)
            {
                case CurrentProgram:
                    return SelectProgram(data[0]);
                case MicrophoneAttenuation:
                    Attenuate(_microphone, data);
                    break;
                case StreamAttenuation:
                    Attenuate(_stream, data);
                    break;
                case ProgramSelector:
                    _selector = (byte)(data[0] % Programs);
                    break;
                case ProgramName:
                    _names[_selector] = Encoding.UTF8.GetString(data).TrimEnd('\0');
                    break;
                case ActivityLog:
                    // 1 starts the log's transfer, told as a notification: its length, the minutes
                    // the instrument has been on, and the minutes worn in each program.
                    if (data.Length == 0 || data[0] != 1)
                    {
                        return Enumerable.Empty<Value>();
                    }
                    Worn();
                    var minutes = new[] { Math.Max(1, (DateTime.UtcNow - _on).TotalMinutes) }.Concat(_worn.Select(w => w.TotalMinutes));
                    var log = minutes.SelectMany(m => BitConverter.GetBytes((ushort)Math.Min(ushort.MaxValue, m))).ToArray();
                    data = BitConverter.GetBytes((ushort)log.Length).Concat(log).ToArray();
                    break;
                case HistoryRecord:
                    // The record for the cloud's challenge: a header, a digest of the challenge
                    // with the fitting, then the fitting, product and programs it is of.
                    var fitting = this["Last fitted ID"].Data.Concat(this["Product ID"].Data.Concat(new byte[20]).Take(20)).Concat(this["Fitted programs"].Data).Concat(this["Available programs version"].Data).ToArray();
                    data = new byte[] { 1 }.Concat(System.Security.Cryptography.SHA256.HashData(data.Concat(fitting).ToArray())).Concat(fitting).ToArray();
                    break;
                case CloudLogin:
                    // The answer to the cloud's challenge written here: a status byte (0, done)
                    // and the challenge's SHA-256 digest, which the cloud checks.
                    data = new byte[] { 0 }.Concat(System.Security.Cryptography.SHA256.HashData(data)).ToArray();
                    break;
                default:
                    if (ProgramParts.ContainsKey(value.Name) && data.Length == Part(value.Name).Length)
                    {
                        data.CopyTo(Part(value.Name));
                    }
                    break;
            }
            value.Data = data;
            return new[] { value };
        }

        public IEnumerable<Value> SelectProgram(byte program)
        {
            Worn();
            _program = (byte)(program % Programs);
            return new[] { this[CurrentProgram], this[MicrophoneAttenuation], this[StreamAttenuation] };
        }

        /// <summary>
        /// The program's name as the app last wrote it (or as fitted); 1 for the first.
        /// </summary>
        public string Name(int program) => _names[program - 1];

        /// <summary>
        /// A program's value of that name (the current program's unless one is given), its part of
        /// all programs' value; empty for a program it holds none for.
        /// </summary>
        public Span<byte> Part(string name, int program = -1)
        {
            var (all, size) = ProgramParts[name];
            var data = this[all].Data;
            var start = (program < 0 ? _program : program) * size;
            return start + size <= data.Length ? data.AsSpan(start, size) : Span<byte>.Empty;
        }

        /// <summary>
        /// What the values hold now, kept through a restart: each handle's bytes and the programs'
        /// names, categories and attenuations, the current program and the name selector.
        /// </summary>
        public void KeepIn(Held held)
        {
            held.Values = _handles.ToDictionary(h => h.Key, h => h.Value.Data.ToArray());
            (held.Names, held.Categories, held.Microphone, held.Stream) = (_names.ToArray(), _categories.ToArray(), _microphone.ToArray(), _stream.ToArray());
            (held.Program, held.Selector) = (_program, _selector);
        }

        /// <summary>
        /// Takes back what was kept before a restart.
        /// </summary>
        public void TakeFrom(Held held)
        {
            foreach (var value in held.Values.Where(v => _handles.ContainsKey(v.Key)))
            {
                _handles[value.Key].Data = value.Value;
            }
            held.Names.CopyTo(_names, 0);
            held.Categories.CopyTo(_categories, 0);
            held.Microphone.CopyTo(_microphone, 0);
            held.Stream.CopyTo(_stream, 0);
            (_program, _selector) = (held.Program, held.Selector);
        }

        /// <summary>
        /// The time since the last program change counts as worn in the current program.
        /// </summary>
        private void Worn()
        {
            _worn[_program] += DateTime.UtcNow - _since;
            _since = DateTime.UtcNow;
        }

        private void Attenuate(byte[] programs, byte[] data)
        {
            if (data.Length == 2)
            {
                programs[data[0] % Programs] = data[1];
            }
            else if (data.Length == 1)
            {
                programs[_program] = data[0];
            }
        }

        /// <summary>
        /// A value behind the command channel: its handle, name, what it allows and its bytes.
        /// </summary>
        internal sealed class Value
        {
            public int Handle { get; set; }

            public string Name { get; set; }

            public bool Readable { get; set; }

            public bool Writable { get; set; }

            public bool Notifying { get; set; }

            public byte[] Data { get; set; }
        }
    }
}
