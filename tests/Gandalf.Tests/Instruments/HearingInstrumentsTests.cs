using System;
using System.Threading.Tasks;
using Android.OS;
using Common;
using Gandalf.Tests.App;
using HearingInstruments;
using Model;
using Xunit;

namespace Gandalf.Tests.Instruments
{
    /// <summary>
    /// The app (started as on a phone, not in demo mode) with a pair of instruments paired in the
    /// phone's Bluetooth settings: its hearing model reaches them through the Android BLE manager
    /// and the handle-based platform.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class HearingInstrumentsTests : IDisposable
    {
        private readonly InstrumentPair _pair = InstrumentPair.Attach();
        private readonly AppRig _app = new AppRig(onDevice: true);

        [Fact]
        public async Task TheHearingModelConnectsBothInstruments()
        {
            var system = await Connected();

            Assert.Equal(HearingInstrumentState.Connected, system.HILeft.State);
            Assert.Equal(HearingInstrumentState.Connected, system.HIRight.State);
        }

        private async Task<IHearingSystem> Connected()
        {
            DeviceStorage.DestroyInstance();
            var connections = await Singleton.Get<IConnectionManager>();
            // As the entry flow's screen does it: on the main thread.
            new Handler(Looper.MainLooper).Post(() => connections.TriggerDiscoveryAttempt());
            var system = (await Singleton.Get<IHearingModel>()).LiveHearingSystem;
            await Until(() => system.HILeft.State == HearingInstrumentState.Connected && system.HIRight.State == HearingInstrumentState.Connected);
            return system;
        }

        private static async Task Until(Func<bool> condition, int seconds = 60)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            Singleton.Get<IConnectionManager>().Result.DisconnectAsync().Wait();
            _pair.Detach();
        }
    }
}
