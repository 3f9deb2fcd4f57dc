// Stand-in for the maker's cloud service: what it keeps (store.json and uploads/ in the data folder), so a restart keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Newtonsoft.Json;

namespace CloudService
{
    /// <summary>What the service offers; kept in the store, where it can be edited between runs.</summary>
    internal sealed class Settings
    {
        public int TokenMinutes { get; set; } = 60;

        public int LicenceDays { get; set; } = 365;

        public int ConsentDays { get; set; } = 365;

        public bool GlobalROSIndicator { get; set; } = true;

        public bool GlobalRFUIndicator { get; set; } = true;
    }

    internal enum LicenceState
    {
        Active,
        Renewed,
        Revoked,
    }

    internal sealed class Licence
    {
        public ClientID ClientID { get; set; }

        public DateTimeOffset Issued { get; set; }

        public DateTimeOffset Expires { get; set; }

        public LicenceState State { get; set; }

        public List<string> HIIDs { get; set; } = new List<string>();

        /// <summary>The challenges given to the phone for its instruments, with when.</summary>
        public Dictionary<string, DateTimeOffset> Challenges { get; set; } = new Dictionary<string, DateTimeOffset>();
    }

    /// <summary>A sign-in: the access token's licence, expiry and refresh cookie.</summary>
    internal sealed class Session
    {
        public string Licence { get; set; }

        public string RefreshToken { get; set; }

        public DateTimeOffset Expires { get; set; }
    }

    internal sealed class Device
    {
        public MobileDevice Info { get; set; }

        public List<string> HIIDs { get; set; } = new List<string>();

        public DateTimeOffset Registered { get; set; }
    }

    internal sealed class Instrument
    {
        public HearingInstrumentDataModel Model { get; set; }

        public string DeviceID { get; set; }

        /// <summary>Every fitting id the instrument was seen with, the first one first.</summary>
        public List<ulong> Fittings { get; set; } = new List<ulong>();

        public CochlearPairingInfoModel Pairing { get; set; }
    }

    /// <summary>Who fitted an instrument, by the fitting software's ids, as its phone sent them.</summary>
    internal sealed class FittedBy
    {
        public string HcpUserId { get; set; }

        public string StoreId { get; set; }

        public string FswPatientGuid { get; set; }
    }

    /// <summary>The wearer of a set of instruments, with the consent they gave.</summary>
    internal sealed class Patient
    {
        public string PatientID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        public List<string> HIIDs { get; set; } = new List<string>();

        public List<string> DeviceIDs { get; set; } = new List<string>();

        public string ConsentID { get; set; }

        public ConsentStatus Status { get; set; }

        public ConsentTypes ConsentType { get; set; }

        public string OptionalConsents { get; set; }

        public DateTimeOffset AcceptedDate { get; set; }

        public DateTimeOffset ExpirationDate { get; set; }
    }

    internal sealed class Rsr
    {
        public RemoteServiceRequestDataModel Model { get; set; }

        public string Package { get; set; }
    }

    /// <summary>A received upload (ADL, DHR, transducer); its body is kept as a file under uploads/.</summary>
    internal sealed class Upload
    {
        public string Kind { get; set; }

        public string File { get; set; }

        public DateTimeOffset Received { get; set; }

        /// <summary>The instruments and fittings the package names, as "HIID:fitting".</summary>
        public List<string> Fittings { get; set; } = new List<string>();
    }

    internal sealed class Store
    {
        private string _folder;
        private bool _closed;

        public Settings Settings { get; set; } = new Settings();

        /// <summary>The last id given out of each kind (device-1, rsr-1, …).</summary>
        public Dictionary<string, int> LastIds { get; set; } = new Dictionary<string, int>();

        public Dictionary<string, Licence> Licences { get; set; } = new Dictionary<string, Licence>();

        /// <summary>Sign-ins by access token.</summary>
        public Dictionary<string, Session> Tokens { get; set; } = new Dictionary<string, Session>();

        public Dictionary<string, Device> Devices { get; set; } = new Dictionary<string, Device>();

        /// <summary>Instruments by HIID (Base64, as the app sends it).</summary>
        public Dictionary<string, Instrument> Instruments { get; set; } = new Dictionary<string, Instrument>();

        public Dictionary<string, Patient> Patients { get; set; } = new Dictionary<string, Patient>();

        /// <summary>The fitting software's ids a phone sent with its instruments at its initialisation, by HIID.</summary>
        public Dictionary<string, FittedBy> FittedBy { get; set; } = new Dictionary<string, FittedBy>();

        /// <summary>Each consent text the service offered, by its version (the consent id).</summary>
        public Dictionary<string, string> ConsentTexts { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, Rsr> Rsrs { get; set; } = new Dictionary<string, Rsr>();

        public Dictionary<string, RFTStatus> RftStatus { get; set; } = new Dictionary<string, RFTStatus>();

        /// <summary>RFU status by "RFUID HIID".</summary>
        public Dictionary<string, RFUStatus> RfuStatus { get; set; } = new Dictionary<string, RFUStatus>();

        /// <summary>Fitting ratings by the fittings they rate ("HIID:fitting" joined by "|").</summary>
        public Dictionary<string, RemoteFineTuningRatingsModel> Ratings { get; set; } = new Dictionary<string, RemoteFineTuningRatingsModel>();

        public List<Upload> Uploads { get; set; } = new List<Upload>();

        /// <summary>Live-assistance sessions by id: the phone's connection events and signals, the end.</summary>
        public Dictionary<string, LiveSessionRecord> LiveSessions { get; set; } = new Dictionary<string, LiveSessionRecord>();

        private string StorePath => Path.Combine(_folder, "store.json");

        public static Store Load(string folder)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "store.json");
            var store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
            store._folder = folder;
            store.Save();
            return store;
        }

        public void Save()
        {
            if (_closed)
            {
                return;
            }

            var temporary = StorePath + ".new";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(temporary, StorePath, true);
        }

        /// <summary>The service has ended (under the store's lock): nothing more is written to its folder.</summary>
        public void Close() => _closed = true;

        public string NewId(string kind) => kind + "-" + (LastIds[kind] = LastIds.GetValueOrDefault(kind) + 1);

        public static string NewSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');

        /// <summary>Keeps an upload's body as received, under uploads/.</summary>
        public Upload KeepUpload(string kind, string body)
        {
            var upload = new Upload { Kind = kind, File = Path.Combine("uploads", NewId(kind) + ".json"), Received = DateTimeOffset.UtcNow };
            if (_closed)
            {
                return upload;
            }

            Directory.CreateDirectory(Path.Combine(_folder, "uploads"));
            File.WriteAllText(Path.Combine(_folder, upload.File), body);
            Uploads.Add(upload);
            return upload;
        }

        public LiveSessionRecord LiveSession(string sessionId) =>
            LiveSessions.TryGetValue(sessionId, out var record) ? record : LiveSessions[sessionId] = new LiveSessionRecord();

        /// <summary>A session ends when the clinic's file says so or once the phone has left it.</summary>
        public bool HasEnded(LiveAssistanceSession session) =>
            session.Ended || (LiveSessions.TryGetValue(session.SessionID, out var record) && record.Ended != null);

        public Patient PatientOf(IEnumerable<string> hiids)
        {
            var wanted = hiids.Where(h => h != null).ToList();
            return Patients.Values.FirstOrDefault(p => p.HIIDs.Intersect(wanted).Any());
        }
    }
}
