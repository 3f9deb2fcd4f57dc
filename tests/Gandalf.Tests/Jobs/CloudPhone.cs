using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Gandalf.Tests.Droid;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// A phone with its instruments that talks to the cloud service stand-in, started in this
    /// process on a free port and a fresh data folder: the app's stored configuration points at
    /// it before the start (as the example host's --cloud does), and the phone goes through the
    /// entry flow to the main screen; made alone, the service, whose Configure a test's own
    /// phone takes before its start. Disposing ends the app and the service.
    /// </summary>
    internal sealed class CloudPhone : IDisposable
    {
        public CloudPhone()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Server = new CloudService.CloudServer(((IPEndPoint)port.LocalEndpoint).Port, Directory.CreateTempSubdirectory().FullName);
            port.Stop();
            Server.Start();
        }

        public CloudService.CloudServer Server { get; }

        public PairedPhone Paired { get; private set; }

        public Phone Phone => Paired.Phone;

        public global::Cloud.ICloudManager CloudManager => Mvx.Resolve<global::Cloud.ICloudManager>();

        public static async Task<CloudPhone> AtMainScreen()
        {
            var phone = new CloudPhone();
            try
            {
                phone.Paired = await PairedPhone.AtMainScreen(phone.Configure);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A phone's beforeStart: its stored configuration points at the service, and the OpenTok
        /// stand-in at its video service.
        /// </summary>
        public void Configure(Android.App.Application app)
        {
            new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData
                {
                    CloudUrl = Server.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0,
                    IsTestViewEnabled = false, PersistentConfiguration = true,
                }));
            Environment.SetEnvironmentVariable("OPENTOK_API_URL", Server.Url);
        }

        /// <summary>
        /// At the main screen, the wearer accepts the consent the app asks for on its first
        /// registration (Start, Next, Agree to each step, OK), and declines the app tour, which
        /// the startup rules offer before or after it; returns once the phone is registered and
        /// the cloud services are available.
        /// </summary>
        public static async Task<CloudPhone> Registered()
        {
            var phone = await AtMainScreen();
            try
            {
                var first = await phone.Phone.WaitFor(() => phone.Find("No, thanks") ?? phone.Find("Start"));
                var tourFirst = first.Text == "No, thanks";
                if (tourFirst)
                {
                    await phone.Phone.Tap("No, thanks");
                }

                await phone.Phone.Tap("Start");
                await phone.Phone.Tap("Next");
                await phone.Phone.Tap("Agree");
                await phone.Phone.Shown("Product improvement");
                await phone.Phone.Tap("Agree");
                await phone.Phone.Tap("OK");
                if (!tourFirst)
                {
                    await phone.Phone.Tap("No, thanks");
                }

                await phone.Phone.WaitFor(() => phone.CloudManager.Consent.CloudAvailability.IsRosAvailable == true && !string.IsNullOrEmpty(phone.CloudManager.MobileDeviceId) ? phone : null);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The shown text view with that text in the newest dialog or the top activity, if any.
        /// </summary>
        private Android.Widget.TextView Find(string text) =>
            Phone.Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Append(Phone.Host.TopActivity?.Window.DecorView).Where(v => v != null)
                .SelectMany(Phone.Views).OfType<Android.Widget.TextView>().FirstOrDefault(t => t.Text == text && t.IsShown);

        /// <summary>
        /// The wearer's consent for the pair on file in the service (given before, as on an
        /// earlier phone), so a phone registers without asking; returns the instruments' HIIDs.
        /// </summary>
        public string[] ConsentOnFile(HearingInstruments.InstrumentPair pair)
        {
            var hiids = new[] { HIID(pair.Left), HIID(pair.Right) };
            var store = (CloudService.Store)typeof(CloudService.CloudServer).GetField("_store", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Server);
            store.Patients["patient"] = new CloudService.Patient { PatientID = "patient", HIIDs = hiids.ToList(), ConsentID = "1", Status = CyveZo.XPlatform.CloudCommonData.ConsentStatus.Approved, ExpirationDate = DateTimeOffset.UtcNow.AddYears(1) };
            return hiids;
        }

        /// <summary>The instrument's HIID as the app sends it (its serial, from its address).</summary>
        private static string HIID(HearingInstruments.Instrument instrument)
        {
            var address = instrument.Address.Split(':');
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"HIID12{Convert.ToInt32(address[4], 16):D6}{address[5]}").Concat(new byte[6]).ToArray());
        }

        /// <summary>
        /// What the service keeps now (its store.json), read without touching it.
        /// </summary>
        public CloudService.Store Stored() =>
            JsonConvert.DeserializeObject<CloudService.Store>(File.ReadAllText(Path.Combine(Server.DataFolder, "store.json")));

        public void Dispose()
        {
            Paired?.Dispose();
            Server.Dispose();
            Environment.SetEnvironmentVariable("OPENTOK_API_URL", null);
            Directory.Delete(Server.DataFolder, true);
        }
    }
}
