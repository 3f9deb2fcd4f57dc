// Stand-in for a pair of hearing instruments (a device that can't be had here): left and right of one hearing system, as the host puts them in the Bluetooth stand-in's range.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace HearingInstruments
{
    /// <summary>
    /// Two instruments that know each other by their network ids and keep their programs in
    /// step. Each pair made in a process has addresses of its own. A pair with a file keeps there
    /// what its instruments hold (settings written, bonds by app index), as instruments keep it
    /// through a restart.
    /// </summary>
    public sealed class InstrumentPair
    {
        private static int _lastPair;

        private readonly string _file;
        private readonly Stored _stored;

        private InstrumentPair(int pair, string file)
        {
            Left = new Instrument(pair, true);
            Right = new Instrument(pair, false);
            Left.Partner = Right;
            Right.Partner = Left;
            _file = file;
            _stored = new Stored { Pair = pair };
        }

        public Instrument Left { get; }

        public Instrument Right { get; }

        /// <summary>
        /// A new pair comes into range, paired in the phone's Bluetooth settings (bonded). With a
        /// file, the pair that file holds comes back as it was left (a new pair when there is
        /// none yet), and what it holds is kept there.
        /// </summary>
        public static InstrumentPair Attach(string file = null)
        {
            var stored = file != null && File.Exists(file) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(file)) : null;
            var pair = new InstrumentPair(stored?.Pair ?? Interlocked.Increment(ref _lastPair), file);
            if (stored != null)
            {
                pair.Left.TakeFrom(stored.Left);
                pair.Right.TakeFrom(stored.Right);
            }

            if (file != null)
            {
                pair.Left.Kept = pair.Right.Kept = pair.Keep;
                pair.Left.Keep();
                pair.Right.Keep();
            }

            pair.Left.Attach(true);
            pair.Right.Attach(true);
            return pair;
        }

        /// <summary>
        /// The clinic fits the pair anew: the fitting software writes a new last fitted id to
        /// both (the time of the fitting in its upper half, the software's version, 1.0.0.0, in
        /// its lower one), and they restart.
        /// </summary>
        public void Fit()
        {
            var id = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds() << 32 | 0x01000000;
            Left.Fit(id);
            Right.Fit(id);
        }

        /// <summary>
        /// Both leave range for good, and the phone forgets them.
        /// </summary>
        public void Detach()
        {
            Left.Detach();
            Right.Detach();
        }

        private void Keep(Instrument instrument, Held held)
        {
            lock (_stored)
            {
                if (instrument.IsLeft)
                {
                    _stored.Left = held;
                }
                else
                {
                    _stored.Right = held;
                }

                if (_stored.Left != null && _stored.Right != null)
                {
                    File.WriteAllText(_file + ".new", JsonSerializer.Serialize(_stored));
                    File.Move(_file + ".new", _file, true);
                }
            }
        }

        /// <summary>
        /// The pair's file: its number (its addresses and ids) and what each instrument holds.
        /// </summary>
        internal sealed class Stored
        {
            public int Pair { get; set; }

            public Held Left { get; set; }

            public Held Right { get; set; }
        }
    }

    /// <summary>
    /// What an instrument holds through a restart: each handle's bytes, the programs' names,
    /// categories and attenuations, the current program and name selector, and its bonds with
    /// apps by index.
    /// </summary>
    internal sealed class Held
    {
        public Dictionary<int, byte[]> Values { get; set; }

        public string[] Names { get; set; }

        public byte[] Categories { get; set; }

        public byte[] Microphone { get; set; }

        public byte[] Stream { get; set; }

        public byte Program { get; set; }

        public byte Selector { get; set; }

        public Dictionary<byte, byte[]> Bonds { get; set; }

        public byte LastBond { get; set; }
    }
}
