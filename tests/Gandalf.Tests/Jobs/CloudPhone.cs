using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Gandalf.Droid;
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

        /// <summary>
        /// A first start, as Phone.ToMainScreen goes through it, on to the main screen; there the
        /// wearer accepts the consent the app asks for on its first registration (Start, Next,
        /// Agree to each step, OK), allows the background location and declines the app tour,
        /// which the startup rules offer in an order that depends on when the consent is asked
        /// for; returns once the phone is registered and the cloud services are available.
        /// </summary>
        public static async Task<CloudPhone> Registered()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var cloud = new CloudService.CloudServer(((IPEndPoint)port.LocalEndpoint).Port, Directory.CreateTempSubdirectory().FullName);
            port.Stop();
            cloud.Start();
            var phone = new CloudPhone(cloud);
            try
            {
                var started = new PairedPhone(HearingInstruments.InstrumentPair.Attach(), new Phone(app =>
                {
                    new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                        JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData
                        {
                            CloudUrl = cloud.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0,
                            IsTestViewEnabled = false, PersistentConfiguration = true,
                        }));
                    Environment.SetEnvironmentVariable("OPENTOK_API_URL", cloud.Url);
                }));
                phone.Paired = await PairedPhone.AtMainScreen(started, phone.ToRegistered);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        private async Task<MainActivity> ToRegistered(PairedPhone paired)
        {
            var p = paired.Phone;
            await p.Tap(new Gandalf.Classes.StringsIds("ConsentPopupToolbarItemAgree").Text);
            await p.Tap(new Gandalf.Classes.StringsIds("GCLocationPermissionAllowButtonLabel").Text);
            await p.AnswerPermission(true);
            await p.Tap(new Gandalf.Classes.StringsIds("EntryflowButtonContinue").Text);
            bool consented = false, located = false, toured = false;
            while (!(consented && located && toured))
            {
                var next = await p.WaitFor(() => p.Host.PermissionRequest != null ? "allow" : (Find(p, "No, thanks") ?? Find(p, "Start"))?.Text);
                if (next == "allow")
                {
                    p.Host.AnswerPermissionRequest(true);
                    located = true;
                }
                else if (next == "No, thanks")
                {
                    await p.Tap(next);
                    toured = true;
                }
                else
                {
                    NewConsentStatics();
                    await p.Tap("Start");
                    await p.Tap("Next");
                    await p.Tap("Agree");
                    await p.Shown("Product improvement");
                    await p.Tap("Agree");
                    await p.Tap("OK");
                    consented = true;
                }

                await p.WaitFor(() => Find(p, next) == null ? p : null);
            }

            return await p.WaitFor(() => CloudManager.Consent.CloudAvailability.IsRosAvailable == true && !string.IsNullOrEmpty(CloudManager.MobileDeviceId)
                ? p.Host.TopActivity as MainActivity : null);
        }

        /// <summary>
        /// The consent pages and the missing-consent handler took the process's consent and
        /// persistence managers once (static readonly): as in a new process, they take this
        /// start's.
        /// </summary>
        private static void NewConsentStatics()
        {
            var consent = Mvx.Resolve<global::Model.Consent.IConsentManager>();
            var persistence = Mvx.Resolve<global::Persistence.IPersistenceManager>();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var pages = typeof(Gandalf.Consent.ViewModels.ConsentPageViewModel<Gandalf.Consent.ConsentFlowManager, Gandalf.Consent.ConsentFlow>);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(pages.TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Gandalf.Consent.ConsentHandlerForMissingConsent).TypeHandle);
            foreach (var (field, value) in new (System.Reflection.FieldInfo, object)[]
            {
                (pages.GetField("_consentManager", flags), consent),
                (pages.GetField("_persistenceManager", flags), persistence),
                (typeof(Gandalf.Consent.ConsentHandlerForMissingConsent).GetField("<PersistenceManager>k__BackingField", flags), persistence),
            })
            {
                // A static readonly field is set by code that stores it, as reflection refuses to.
                var store = new System.Reflection.Emit.DynamicMethod("Set" + field.Name, null, new[] { typeof(object) }, typeof(CloudPhone).Module, true);
                var il = store.GetILGenerator();
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                il.Emit(System.Reflection.Emit.OpCodes.Castclass, field.FieldType);
                il.Emit(System.Reflection.Emit.OpCodes.Stsfld, field);
                il.Emit(System.Reflection.Emit.OpCodes.Ret);
                store.Invoke(null, new[] { value });
            }
        }

        /// <summary>
        /// The shown text view with that text in the newest dialog or the top activity, if any.
        /// </summary>
        private static Android.Widget.TextView Find(Phone phone, string text) =>
            phone.Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Append(phone.Host.TopActivity?.Window.DecorView).Where(v => v != null)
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
