using System;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <summary>
    /// An in situ session: the instrument runs its in situ app, which plays test tones and reads
    /// the noise level, until Exit loads the normal app again.
    /// </summary>
    internal class InsituApplication : IInsituApplication
    {
        private readonly IHIPlatform platform;

        private InsituApplication(IHearingInstrument hearingInstrument, IHIPlatform platform)
        {
            HearingInstrument = hearingInstrument;
            this.platform = platform;
        }

        public IHearingInstrument HearingInstrument { get; }

        /// <summary>
        /// Loads the in situ app on the platform the connection manager has bound to the instrument.
        /// </summary>
        internal static async Task<IInsituApplication> Start(IHearingInstrument hearingInstrument, IConnectionManager connectionManager)
        {
            var platform = connectionManager.GetHIPlatformBindingForHI(hearingInstrument)?.HIPlatform
                           ?? throw new InvalidOperationException("The hearing instrument is not connected");
            await (await platform.Get<GNLoadInSitu>()).StartInSituApp();
            return new InsituApplication(hearingInstrument, platform);
        }

        public async Task Exit()
        {
            await (await platform.Get<GNLoadInSitu>()).StopInSituApp();
        }

        public async Task PlayTone(TimeSpan duration, int frequency, short decibel, bool warble)
        {
            await (await platform.Get<GNInSituCommandCenter>()).StartTone(decibel, (int)duration.TotalMilliseconds, frequency, warble ? 1 : 0);
        }

        public async Task StopTone()
        {
            await (await platform.Get<GNInSituCommandCenter>()).StopTone();
        }

        public async Task<int> ReadNoiseLevel()
        {
            return await (await platform.Get<GNGetNoiseLevel>()).ReadNoiseLevel();
        }
    }
}
