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
    /// entry flow to the main screen. Disposing ends the app and the service.
    /// </summary>
    internal sealed class CloudPhone : IDisposable
    {
        private CloudPhone(CloudService.CloudServer cloud)
        {
            Cloud = cloud;
        }

        public CloudService.CloudServer Cloud { get; }

        public PairedPhone Paired { get; private set; }

        public Phone Phone => Paired.Phone;

        public global::Cloud.ICloudManager CloudManager => Mvx.Resolve<global::Cloud.ICloudManager>();

        public static async Task<CloudPhone> AtMainScreen(HearingInstruments.InstrumentPair pair = null, string store = null, bool entryFlowOnly = false, Action<string, string[]> published = null)
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var folder = Directory.CreateTempSubdirectory().FullName;
            if (store != null)
            {
                File.WriteAllText(Path.Combine(folder, "store.json"), store);
            }

            published?.Invoke(folder, new[] { HIID(pair.Left), HIID(pair.Right) });

            var cloud = new CloudService.CloudServer(((IPEndPoint)port.LocalEndpoint).Port, folder);
            port.Stop();
            cloud.Start();
            var phone = new CloudPhone(cloud);
            try
            {
                phone.Paired = await PairedPhone.AtMainScreen(phone.Configure, pair, entryFlowOnly);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>The app's configuration points at the service before the start.</summary>
        private void Configure(Android.App.Application app)
        {
            new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData
                {
                    CloudUrl = Cloud.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0,
                    IsTestViewEnabled = false, PersistentConfiguration = true,
                }));
            Environment.SetEnvironmentVariable("OPENTOK_API_URL", Cloud.Url);
        }

        /// <summary>
        /// The app is ended and set up afresh (a new data folder) with the same instruments and
        /// service, through the entry flow to the main screen.
        /// </summary>
        public async Task Reinstalled()
        {
            var pair = Paired.Pair;
            Paired.Phone.Dispose();
            Paired = await PairedPhone.AtMainScreen(Configure, pair);
        }

        /// <summary>
        /// At the main screen, the wearer accepts the consent the app asks for on its first
        /// registration (Start, Next, Agree to each step, OK), and declines the app tour, which
        /// the startup rules offer before or after it; returns once the phone is registered and
        /// the cloud services are available.
        /// </summary>
        public static async Task<CloudPhone> Registered()
        {
            var phone = await AtMainScreen(entryFlowOnly: true);
            try
            {
                for (var consented = false; !consented;)
                {
                    // The main screen's location request, the tour and the consent come in the
                    // order the app's start and the registration take.
                    var next = await phone.Phone.WaitFor(() => (object)phone.Phone.Host.PermissionRequest ?? phone.Find("No, thanks") ?? phone.Find("Start"));
                    if (!(next is Android.Widget.TextView label))
                    {
                        phone.Phone.Host.AnswerPermissionRequest(true);
                        continue;
                    }

                    await phone.Phone.Tap(label.Text);
                    if (label.Text == "Start")
                    {
                        await phone.Phone.Tap("Next");
                        await phone.Phone.Tap("Agree");
                        await phone.Phone.Shown("Product improvement");
                        await phone.Phone.Tap("Agree");
                        await phone.Phone.Tap("OK");
                        consented = true;
                    }
                }

                if (await Task.WhenAny(phone.Phone.Shown("No, thanks"), Task.Delay(3000)) is Task<Android.Widget.TextView> tour)
                {
                    await phone.Phone.Tap(tour.Result.Text);
                }

                await phone.WhenRegistered();
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// At the main screen of a wearer who gave the consent before (on an earlier phone, so
        /// the service holds it for the instruments); returns once the phone is registered.
        /// published puts what the clinic has published in the service's folder (with the
        /// instruments' HIIDs) before the start.
        /// </summary>
        public static async Task<CloudPhone> Consented(Action<string, string[]> published = null)
        {
            var pair = HearingInstruments.InstrumentPair.Attach();
            var hiids = new[] { HIID(pair.Left), HIID(pair.Right) };
            var patient = new { PatientID = "patient-1", HIIDs = hiids, ConsentID = "1", Status = "Approved", OptionalConsents = "analytics=True", ExpirationDate = DateTimeOffset.UtcNow.AddYears(1) };
            var phone = await AtMainScreen(pair, JsonConvert.SerializeObject(new { Patients = new System.Collections.Generic.Dictionary<string, object> { ["patient-1"] = patient } }), published: published);
            try
            {
                await phone.WhenRegistered();
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>Once the phone is registered and the cloud services are available.</summary>
        private Task<CloudPhone> WhenRegistered() =>
            Phone.WaitFor(() => CloudManager.Consent.CloudAvailability.IsRosAvailable == true && !string.IsNullOrEmpty(CloudManager.MobileDeviceId) ? this : null);

        /// <summary>The instrument's HIID as the app sends it (its serial, from its address).</summary>
        public static string HIID(HearingInstruments.Instrument instrument)
        {
            var address = instrument.Address.Split(':');
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"HIID12{Convert.ToInt32(address[4], 16):D6}{address[5]}").Concat(new byte[6]).ToArray());
        }

        /// <summary>
        /// The shown text view with that text in the newest dialog or the top activity, if any.
        /// </summary>
        private Android.Widget.TextView Find(string text) =>
            Phone.Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Append(Phone.Host.TopActivity?.Window.DecorView).Where(v => v != null)
                .SelectMany(Phone.Views).OfType<Android.Widget.TextView>().FirstOrDefault(t => t.Text == text && t.IsShown);

        /// <summary>
        /// What the service keeps now (its store.json), read without touching it.
        /// </summary>
        public CloudService.Store Stored() =>
            JsonConvert.DeserializeObject<CloudService.Store>(File.ReadAllText(Path.Combine(Cloud.DataFolder, "store.json")));

        public void Dispose()
        {
            Paired?.Dispose();
            Cloud.Dispose();
            Environment.SetEnvironmentVariable("OPENTOK_API_URL", null);
            Directory.Delete(Cloud.DataFolder, true);
        }
    }
}
