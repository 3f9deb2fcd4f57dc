/*
 * Attaches an instrument pair, starts an app rig on the device path, and checks connection,
 * settings flowing both ways and rebonding. Each test first calls Connected, which triggers
 * discovery on the main thread and polls until both instruments of the live hearing system are
 * Connected. OnMain only posts work, so every effect is checked by polling with Until. Dispose
 * disconnects before detaching the pair.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using BLE.HI;
using Common;
using Gandalf.Managers.VolumeManager;
using Gandalf.Tests.App;
using HearingInstruments;
using Model;
using MvvmCross.Platform;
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
        /// <summary>
        /// Field initializers run in order, so the pair is attached before the app rig is created.
        /// </summary>
        private readonly InstrumentPair _pair = InstrumentPair.Attach();
        private readonly AppRig _app = new AppRig(onDevice: true);

        [Fact]
        public async Task TheHearingModelConnectsBothInstruments()
        {
            var system = await Connected();

            var connections = await Singleton.Get<IConnectionManager>();
            foreach (var instrument in new[] { system.HILeft, system.HIRight })
            {
                Assert.Equal(HearingInstrumentState.Connected, instrument.State);
                Assert.Equal(HIInterfaceType.Palpatine6, connections.GetHIPlatformBindingForHI(instrument).HIPlatform.InterfaceType);
            }
            // Converting the left UUID back to an address ties the model's left instrument to the
            // pair's left one.
            Assert.Equal(_pair.Left.Address, global::BLE.Droid.BLEDroidDeviceAddressConverter.GuidToAddress(Guid.Parse(system.HILeft.UUID)));
        }

        [Fact]
        public async Task AVolumeAndAProgramSetInTheAppReachTheInstruments()
        {
            var system = await Connected();

            // Posted without waiting, so Until polls both instruments for program 2, the number P2
            // maps to here.
            OnMain(() => system.SetSelectedProgramIndex(ProgramIndex.P2));
            await Until(() => _pair.Left.Program == 2 && _pair.Right.Program == 2);

            OnMain(() => Mvx.Resolve<IVolumeManager>().SetMicrophoneVolume(VolumeSide.All, 120));
            await Until(() => _pair.Left.MicrophoneAttenuation == 120 && _pair.Right.MicrophoneAttenuation == 120);
        }

        [Fact]
        public async Task AProgramChangedOnAnInstrumentReachesTheHearingSystem()
        {
            var system = await Connected();

            _pair.Right.SelectProgram(3);

            await Until(() => system.HILeft.SelectedProgramIndex == ProgramIndex.P3 && system.HIRight.SelectedProgramIndex == ProgramIndex.P3);
        }

        [Fact]
        public async Task AnInstrumentThatNoLongerKnowsTheAppIsBondedAgain()
        {
            var system = await Connected();
            var connections = await Singleton.Get<IConnectionManager>();
            var left = Guid.Parse(system.HILeft.UUID);
            // After the left instrument restarts forgetting its apps, the new bond must carry a
            // higher shared index and the instrument must reconnect.
            var firstBond = connections.GetTrustedBondInformation(left).Value.SharedAppIndex;

            _pair.Left.Restart(forgetApps: true);

            await Until(() => connections.GetTrustedBondInformation(left)?.SharedAppIndex > firstBond && system.HILeft.State == HearingInstrumentState.Connected);
        }

        private async Task<IHearingSystem> Connected()
        {
            DeviceStorage.DestroyInstance();
            var connections = await Singleton.Get<IConnectionManager>();
            // As the entry flow's screen does it: on the main thread.
            OnMain(() => connections.TriggerDiscoveryAttempt());
            var system = (await Singleton.Get<IHearingModel>()).LiveHearingSystem;
            await Until(() => system.HILeft.State == HearingInstrumentState.Connected && system.HIRight.State == HearingInstrumentState.Connected);
            return system;
        }

        private static void OnMain(Action action) => new Handler(Looper.MainLooper).Post(action);

        private static async Task Until(Func<bool> condition, int seconds = 60)
        {
            // Polls every 100 ms for up to seconds × 10 tries (600, about 60 s, by default) and
            // stops early once the condition holds.
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Blocks until disconnected, so the pair is detached only after the connection closes.
            Singleton.Get<IConnectionManager>().Result.DisconnectAsync().Wait();
            _pair.Detach();
        }
    }
}
