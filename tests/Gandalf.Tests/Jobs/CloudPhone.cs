using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gandalf.Droid;
using Gandalf.Tests.Droid;
using HearingInstruments;
using Newtonsoft.Json;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// A paired phone whose app is pointed at the cloud stand-in, started in this process on a
    /// free port with a data folder of its own, where the wearer's consent is on file (given
    /// before, as on an earlier phone); taken to the main screen and on until the app has
    /// registered with the cloud. Disposing ends the app and the service.
    /// </summary>
    internal sealed class CloudPhone : IDisposable
    {
        private readonly CloudService.CloudServer _server;

        private CloudPhone(InstrumentPair pair, string data)
        {
            Pair = pair;
            Data = data;
            var hiids = new[] { pair.Left, pair.Right }.Select(HIID).ToArray();
            File.WriteAllText(Path.Combine(data, "store.json"), JsonConvert.SerializeObject(new
            {
                Patients = new { patient = new { PatientID = "patient", HIIDs = hiids, ConsentID = "1", Status = "Approved", ExpirationDate = DateTimeOffset.UtcNow.AddYears(1) } },
            }));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new CloudService.CloudServer(port, data);
            _server.Start();
            Phone = new Phone(app => new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData { CloudUrl = _server.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0, PersistentConfiguration = true })));
        }

        public InstrumentPair Pair { get; }

        public Phone Phone { get; }

        /// <summary>The stand-in's data folder, where the clinic publishes (rft/, rsr/, ...).</summary>
        public string Data { get; }

        public MainActivity Main { get; private set; }

        /// <summary>The instrument's HIID as the app sends it.</summary>
        public static string HIID(Instrument instrument)
        {
            var address = instrument.Address.Split(':');
            return Convert.ToBase64String(Encoding.ASCII.GetBytes($"HIID12{Convert.ToInt32(address[4], 16):D6}{address[5]}").Concat(new byte[6]).ToArray());
        }

        public static async Task<CloudPhone> Registered(Action<CloudPhone> publish = null)
        {
            var phone = new CloudPhone(InstrumentPair.Attach(), Directory.CreateTempSubdirectory().FullName);
            try
            {
                publish?.Invoke(phone);
                phone.Main = await phone.Phone.ToMainScreen();
                var cloud = MvvmCross.Platform.Mvx.Resolve<global::Cloud.ICloudManager>();
                for (var i = 0; i < 120 && !await cloud.Register.IsRemoteOptimizationServiceAvailableAsync(); i++)
                {
                    await Task.Delay(500);
                }

                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            Phone.Dispose();
            Pair.Detach();
            _server.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
