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

        public static async Task<CloudPhone> AtMainScreen()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var cloud = new CloudService.CloudServer(((IPEndPoint)port.LocalEndpoint).Port, Directory.CreateTempSubdirectory().FullName);
            port.Stop();
            cloud.Start();
            var phone = new CloudPhone(cloud);
            try
            {
                phone.Paired = await PairedPhone.AtMainScreen(app =>
                {
                    new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                        JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData
                        {
                            CloudUrl = cloud.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0,
                            IsTestViewEnabled = false, PersistentConfiguration = true,
                        }));
                    Environment.SetEnvironmentVariable("OPENTOK_API_URL", cloud.Url);
                });
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// At the main screen, the wearer accepts the consent the app asks for on its first
        /// registration (Start, Next, Agree to each step, OK), and declines the app tour, which
        /// the startup rules offer before or after it; returns once the phone is registered and
        /// the cloud services are available. atMainScreen runs before the consent is accepted.
        /// </summary>
        public static async Task<CloudPhone> Registered(Action<CloudPhone> atMainScreen = null)
        {
            var phone = await AtMainScreen();
            try
            {
                atMainScreen?.Invoke(phone);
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
                    await phone.Phone.WaitFor(() => (object)phone.Phone.Host.PermissionRequest ?? phone.Find("No, thanks"));
                    if (phone.Phone.Host.PermissionRequest != null)
                    {
                        phone.Phone.Host.AnswerPermissionRequest(true);
                    }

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
