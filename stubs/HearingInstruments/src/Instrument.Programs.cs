// Stand-in for a hearing instrument (a device that can't be had here): what the wearer's programs hold, as the app left them.
namespace HearingInstruments
{
    public sealed partial class Instrument
    {
        /// <summary>
        /// The name of a program (1 for the first).
        /// </summary>
        public string ProgramName(int program)
        {
            lock (_sync) return _settings.Name(program);
        }

        /// <summary>
        /// A program's standard features: one command id of the app's feature table a slot, 255 for
        /// none.
        /// </summary>
        public byte[] StandardFeatures(int program)
        {
            lock (_sync) return _settings.Part("Standard features", program - 1).ToArray();
        }

        /// <summary>
        /// A program's gain data (bass, middle and treble, as the app writes them).
        /// </summary>
        public byte[] GainData(int program)
        {
            lock (_sync) return _settings.Part("Gain data", program - 1).ToArray();
        }
    }
}
