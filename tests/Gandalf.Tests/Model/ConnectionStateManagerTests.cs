/*
 * Each test builds a ConnectionStateManager over faked connection, BLE and configuration objects,
 * with a real AppStateManager and persistence. It then drives app lifecycle and BLE events and
 * checks which calls were recorded on the connection fake. xUnit creates a new instance per test,
 * so every test starts with fresh fakes. A fixed 100 ms delay gives the manager's asynchronous
 * reactions time to run before the asserts.
 */
using System.Threading.Tasks;
using Android.App;
using BLE;
using Model;
using Model.Managers;
using Xunit;

namespace Gandalf.Tests.Model
{
    public class ConnectionStateManagerTests
    {
        private readonly AppStateManager appState = new AppStateManager();
        private readonly global::Persistence.IPersistenceManager persistence = new global::Persistence.Droid.PersistenceManager(new Application());
        private readonly (IConnectionManager Object, Fake<IConnectionManager> Fake) connection = Fake<IConnectionManager>.Create();
        private readonly (IBLEManager Object, Fake<IBLEManager> Fake) ble = Fake<IBLEManager>.Create();
        private readonly (IConnectionManagerConfiguration Object, Fake<IConnectionManagerConfiguration> Fake) configuration = Fake<IConnectionManagerConfiguration>.Create();

        public ConnectionStateManagerTests()
        {
            // Property answers are keyed by property name, because the fake strips the get_
            // prefix.
            ble.Fake.Returns["State"] = BLEState.On;
            configuration.Fake.Returns["DisconnectWhenGoingToBackground"] = true;
            // The instance is not kept; the tests observe it only through the calls it makes on
            // the fakes passed in.
            new ConnectionStateManager(connection.Object, appState, ble.Object, persistence, configuration.Object);
        }

        [Fact]
        public async Task StartingTheAppResumesDiscoveryAndSleepDisconnects()
        {
            // The entry flow must be marked complete before OnStart; the next test shows that
            // without it discovery is never resumed.
            persistence.EntryFlowCompleted(true);

            appState.OnStart();
            await Task.Delay(100);
            Assert.Contains("ResumeDiscovery()", connection.Fake.Calls);

            appState.OnSleep();
            await Task.Delay(100);
            Assert.Contains("DisconnectAsync()", connection.Fake.Calls);
        }

        [Fact]
        public async Task NothingConnectsBeforeTheEntryFlowIsDone()
        {
            appState.OnStart();
            ble.Fake.Raise("OnStateChanged", BLEState.On);
            await Task.Delay(100);

            Assert.DoesNotContain("ResumeDiscovery()", connection.Fake.Calls);
            // The fake records booleans with their ToString form, so this call is Reset(false,
            // true).
            Assert.Contains("Reset(False,True)", connection.Fake.Calls);
        }

        [Fact]
        public async Task StaysConnectedInTheBackgroundWhenConfiguredSo()
        {
            // This replaces the true set in the constructor for this test only.
            configuration.Fake.Returns["DisconnectWhenGoingToBackground"] = false;
            persistence.EntryFlowCompleted(true);
            appState.OnStart();
            appState.OnSleep();
            await Task.Delay(100);

            Assert.DoesNotContain("DisconnectAsync()", connection.Fake.Calls);
        }
    }
}
