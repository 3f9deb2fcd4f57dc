/*
 * Runs an in-situ session on one hearing instrument: it plays and stops tones, reads the noise
 * level, and can cancel or exit.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public interface IInsituApplication
    {
        IHearingInstrument HearingInstrument
        {
            get;
        }

        Task Cancel();

        Task Exit();

        Task PlayTone(TimeSpan duration, int frequency, short decibel, bool warble);

        Task StopTone();

        Task<int> ReadNoiseLevel();
    }
}
