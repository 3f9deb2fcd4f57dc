/*
 * Declares an in-situ session on one instrument: play and stop tones, read the noise level, and
 * exit.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;


namespace Model
{
    public interface IInsituApplication
    {
        IHearingInstrument HearingInstrument { get; }

        Task Exit();
        Task PlayTone(TimeSpan duration, int frequency, short decibel, bool warble);
        Task StopTone();
        Task<int> ReadNoiseLevel();
    }
}
