/*
 * Builds the app's cloud environment for CloudManager tests. A TestCloudServer answers the licence
 * and token paths itself and passes every other path to the test's handler. The constructor also
 * registers persistence, logging, configuration, the hearing model, network, file system and
 * connection manager in the process-wide Singleton, which is why users of the rig belong to the
 * non-parallel collection. SeedRegistration writes a prior registration into persistence.
 * StartAsync then creates the manager through its factory and gives it registration info from a
 * fake device. Dispose stops the server only and undoes none of the Singleton registrations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Cloud;
using Cloud.Extensions;
using Common;
using Common.ErrorHandling;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Gandalf.Tests.Model;
using Model;
using Model.Configuration;
using Newtonsoft.Json;
using Persistence;
using Xunit;

namespace Gandalf.Tests.Cloud
{
    /// <summary>
    /// The cloud part reads its services from the process-wide Singleton and talks through the
    /// static CloudAgent, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CloudManagerCollection
    {
        /// <summary>
        /// This is the name that [Collection] attributes use to join the non-parallel collection.
        /// </summary>
        public const string Name = "Cloud manager";
    }

    /// <summary>
    /// The app's cloud manager against a TestCloudServer: a phone with network, settings kept in
    /// memory, and a binaural system of two connected instruments. The service signs the app in
    /// (licence, token); every other request goes to the test's handler, which answers null for
    /// "not found".
    /// </summary>
    internal sealed class CloudRig : IDisposable
    {
        public const string DeviceId = "device-1";

        /// <summary>
        /// The handler returns null for a path it does not know, and that null becomes a 404 below.
        /// </summary>
        public CloudRig(Func<TestCloudServer.Request, (int, string)?> handler)
        {
            // Sign-in always yields access token "a1", valid for one hour, so later requests from
            // the manager carry "a1".
            Server = new TestCloudServer(r => r.Path switch
            {
                "gnos/api/license" => (200, Json(new ClientLicense { License = "licence" })),
                "gnos/api/device/token" => (200, Json(new Token { AccessToken = "a1", RefreshToken = "r1", ExpirationDate = DateTimeOffset.UtcNow.AddHours(1) })),
                _ => handler(r) ?? (404, null),
            });
            Persistence = new global::Persistence.Droid.PersistenceManager(new Application());
            Singleton.SetSingleton(Persistence);
            Singleton.SetSingleton(new LogManager(null));
            // The configuration points at the test server's URL, so every request from the manager
            // reaches the handler.
            Configuration = new ConfigurationManager(Server.Url, "sub-key");
            Singleton.SetSingleton(Configuration);
            HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(
                JsonConvert.DeserializeObject<Connectivity>(ModelResources.Read("HearingInstrumentChecker.json")));

            // The id byte tells the sides apart in every value Instrument derives from it: HIID,
            // Bluetooth address, serial number and challenge response.
            Left = Instrument(HearingInstrumentSide.Left, 0x11);
            Right = Instrument(HearingInstrumentSide.Right, 0x22);
            // The system reports both instruments as connected and paired, as fully connected, and
            // picks Left as its best-state instrument.
            var (system, systemFake) = Fake<IHearingSystem>.Create();
            systemFake.Returns["HILeft"] = Left.Object;
            systemFake.Returns["HIRight"] = Right.Object;
            systemFake.Returns["HearingInstruments"] = new List<IHearingInstrument> { Left.Object, Right.Object };
            systemFake.Returns["GetConnectedHearingInstruments"] = new List<IHearingInstrument> { Left.Object, Right.Object };
            systemFake.Returns["GetPairedHearingInstruments"] = new List<IHearingInstrument> { Left.Object, Right.Object };
            systemFake.Returns["HearingSystemFullyConnected"] = true;
            systemFake.Returns["GetHearingInstrumentWithBestAvailableState"] = Left.Object;
            // The current and the live hearing system are the same fake.
            var (model, modelFake) = Fake<IHearingModel>.Create();
            modelFake.Returns["CurrentHearingSystem"] = system;
            modelFake.Returns["LiveHearingSystem"] = system;
            Singleton.SetSingleton(model);

            (var network, Network) = Fake<INetworkMonitor>.Create();
            Network.Returns["IsNetworkAvailable"] = true;
            Singleton.SetSingleton(network);
            Singleton.SetSingleton(Fake<IFileSystemAdapter>.Create().Object);
            var (connections, connectionsFake) = Fake<IConnectionManager>.Create();
            connectionsFake.Returns["HearingSystemDescriptor"] = new HearingSystemDescriptor();
            Singleton.SetSingleton(connections);
        }

        public TestCloudServer Server { get; }

        public IPersistenceManager Persistence { get; }

        public ConfigurationManager Configuration { get; }

        public Fake<INetworkMonitor> Network { get; }

        public (IHearingInstrument Object, Fake<IHearingInstrument> Fake) Left { get; }

        public (IHearingInstrument Object, Fake<IHearingInstrument> Fake) Right { get; }

        public static string Json(object value) => JsonConvert.SerializeObject(value);

        /// <summary>
        /// What an earlier run left: the phone registered under DeviceId, with both services
        /// consented to.
        /// </summary>
        public void SeedRegistration()
        {
            // All three values are stored under the configuration's Configuration object, which is
            // the same one the manager is built with.
            Persistence.SetMobileDeviceID(Configuration.Configuration, DeviceId);
            Persistence.SetRosAvailable(Configuration.Configuration, true);
            Persistence.SetRfuAvailable(Configuration.Configuration, true);
        }

        /// <summary>
        /// The manager as the app starts it, with the registration info of the phone set.
        /// </summary>
        public async Task<CloudManager> StartAsync()
        {
            // The cast throws InvalidCastException if the factory returns any type other than
            // CloudManager.
            var manager = (CloudManager)await new CloudManagerFactory().CreateInstance();
            var (device, deviceFake) = Fake<IDeviceInfo>.Create();
            deviceFake.Returns["AppVersion"] = "4.2";
            deviceFake.Returns["AppPackageName"] = "app.package";
            deviceFake.Returns["Manufacturer"] = "Android";
            deviceFake.Returns["UILanguage"] = "da";
            deviceFake.Returns["PNSHandle"] = "push-1";
            // The registration info is built from a fake device with a fixed app version, package
            // name, manufacturer, UI language "da" and push handle.
            manager.CurrentRegistrationInfo = await AppRegistrationInfo.CreateAsync(device);
            return manager;
        }

        /// <summary>
        /// The HIID is 20 bytes, all zero except the first byte, which holds the id. The id is also
        /// added to the Bluetooth address and appended in decimal to the serial number. For id 0x11
        /// this gives address 0xA0B0C0D0E011 and serial "SN17"; for 0x22 it gives "SN34".
        /// </summary>
        private static (IHearingInstrument, Fake<IHearingInstrument>) Instrument(HearingInstrumentSide side, byte id)
        {
            var (hi, fake) = Fake<IHearingInstrument>.Create();
            var hiid = new byte[20];
            hiid[0] = id;
            fake.Returns["Info"] = new global::Model.HearingInstrumentInfo
            {
                HIID = hiid,
                BluetoothAddress = 0xA0B0C0D0E000UL + id,
                DeviceName = "RS.P6.Top.BeBTE13DWHO.0.0",
                FirmwareRevision = "1.02.345",
                SerialNumber = "SN" + id,
                OwnId = "01:02",
                OtherId = "",
            };
            fake.Returns["Side"] = side;
            fake.Returns["State"] = HearingInstrumentState.Connected;
            // Both instruments report the same last fitted id.
            fake.Returns["LastFittedId"] = 0x5F00000001020304UL;
            fake.Returns["IsRFTEnabled"] = true;
            // The challenge response is the two bytes { id, 0x01 }, so each side answers
            // differently.
            fake.Returns["GetChallengeResponseAsync"] = Task.FromResult(new byte[] { id, 0x01 });
            return (hi, fake);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
