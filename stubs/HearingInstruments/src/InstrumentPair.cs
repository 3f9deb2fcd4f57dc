// Stand-in for a pair of hearing instruments (a device that can't be had here): left and right of one hearing system, as the host puts them in the Bluetooth stand-in's range.
using System.Threading;

namespace HearingInstruments
{
    /// <summary>
    /// Two instruments that know each other by their network ids and keep their programs in
    /// step. Each pair made in a process has addresses of its own.
    /// </summary>
    public sealed class InstrumentPair
    {
        private static int _lastPair;

        private InstrumentPair(int pair)
        {
            Left = new Instrument(pair, true);
            Right = new Instrument(pair, false);
            Left.Partner = Right;
            Right.Partner = Left;
        }

        public Instrument Left { get; }

        public Instrument Right { get; }

        /// <summary>
        /// A new pair comes into range, paired in the phone's Bluetooth settings (bonded).
        /// </summary>
        public static InstrumentPair Attach()
        {
            var pair = new InstrumentPair(Interlocked.Increment(ref _lastPair));
            pair.Left.Attach(true);
            pair.Right.Attach(true);
            return pair;
        }

        /// <summary>
        /// Both leave range for good, and the phone forgets them.
        /// </summary>
        public void Detach()
        {
            Left.Detach();
            Right.Detach();
        }
    }
}
