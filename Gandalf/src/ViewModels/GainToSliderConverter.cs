/*
 * Maps bass, treble and middle gains linearly onto a 0 to 1 slider scale: a gain of -24 gives 0, 0
 * gives 0.5 and +24 gives 1.
 */
using Model;

namespace Gandalf.ViewModels
{
    public class GainToSliderConverter
    {
        public float Bass { get; private set; }
        public float Treble { get; private set; }
        public float Middle { get; private set; }
        public GainToSliderConverter(GainInfo GainInfo)
        {
            this.Bass = (24 + GainInfo.Bass) / 48.0f;
            this.Treble = (24 + GainInfo.Treble) / 48.0f;
            this.Middle = (24 + GainInfo.Middle) / 48.0f;
        }
    }
}
