using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android.App;
using CloudService;
using Newtonsoft.Json;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The cloud service's stand-in in this process, on a free port and a fresh data folder, and
    /// what a phone needs before its start to reach it: the app's stored configuration (as the
    /// example host keeps it) and the OpenTok stand-in's video service.
    /// </summary>
    internal sealed class CloudPhone : IDisposable
    {
        public CloudPhone()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new CloudServer(port, Directory.CreateTempSubdirectory().FullName);
            Server.Start();
            Environment.SetEnvironmentVariable(Com.Opentok.Android.Session.ServiceSetting, Server.Url);
        }

        public CloudServer Server { get; }

        /// <summary>
        /// The beforeStart of a Phone: the app's configuration points at the service.
        /// </summary>
        public void Configure(Application application) =>
            new global::Persistence.Droid.PersistenceManager(application).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                JsonConvert.SerializeObject(new global::Model.Configuration.ConfigurationData
                {
                    CloudUrl = Server.Url, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0, PersistentConfiguration = true,
                }));

        public void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable(Com.Opentok.Android.Session.ServiceSetting, null);
            Directory.Delete(Server.DataFolder, true);
        }
    }
}
