// Stand-in for the maker's cloud service: what the clinic publishes (consent text, RFTs, RSR answers, RFU releases, live-assistance sessions), read from the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudService
{
    /// <summary>An RFU release (rfu/*.json): the app's RFU model for each instrument it names, with release notes by language.</summary>
    internal sealed class RfuRelease : RemoteFirmwareUpdateDataModel
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; } = new List<HearingInstrumentDataModel>();

        public Dictionary<string, string> ReleaseNotes { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>A live-assistance session the clinic offers (la/*.json); its id, token and api key reach the phone in the VoIP push.</summary>
    internal sealed class LiveAssistanceSession
    {
        public string SessionID { get; set; }

        public string Token { get; set; }

        public string ApiKey { get; set; }

        public string CallerName { get; set; }

        public bool HasVideo { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; } = new List<HearingInstrumentDataModel>();

        /// <summary>What the clinician writes in the chat, one line after another once the phone sees the clinician (lines added later follow).</summary>
        public List<string> ChatLines { get; set; } = new List<string>();

        /// <summary>Set when the clinician has left the session.</summary>
        public bool Ended { get; set; }
    }

    /// <summary>
    /// Reads the clinic's files anew on each call, so a file written while the service runs is
    /// offered at once. The instruments a file names are matched by HIID as the app sends it
    /// (the service prints them when a phone registers). A "PackageData" may be written as a JSON
    /// object; it travels as the string the app expects.
    /// </summary>
    internal sealed class Clinic
    {
        private const string PlainConsent =
            "<consent version=\"1\">\n" +
            "  <body><![CDATA[<p>My hearing care professional may receive the settings and usage data of my hearing instruments, answer my requests and send me new settings and firmware.</p>]]></body>\n" +
            "  <checkbox required=\"true\" id=\"services\" title=\"Remote services\"><content><![CDATA[<p>Let my hearing care professional answer my requests and send me new settings and firmware.</p>]]></content></checkbox>\n" +
            "  <checkbox required=\"false\" id=\"analytics\" title=\"Product improvement\"><content><![CDATA[<p>Share how the app is used, to improve it.</p>]]></content></checkbox>\n" +
            "</consent>\n";

        private readonly string _folder;

        public Clinic(string folder)
        {
            _folder = folder;
        }

        /// <summary>The consent text offered now (consent.xml, written in its plain form when missing) and its version, the consent id.</summary>
        public (string Version, string Text) Consent()
        {
            var path = Path.Combine(_folder, "consent.xml");
            if (!File.Exists(path))
            {
                File.WriteAllText(path, PlainConsent);
            }

            var text = File.ReadAllText(path);
            var version = XDocument.Parse(text).Root?.Attribute("version")?.Value;
            return (string.IsNullOrEmpty(version) ? "1" : version, text);
        }

        public List<RemoteFineTuningDataModel> Rfts() => Read<RemoteFineTuningDataModel>("rft", (rft, file) =>
        {
            if (rft.ReceivedDate == default)
            {
                rft.ReceivedDate = file.LastWriteTimeUtc;
            }
        });

        /// <summary>The clinic's answer to an RSR (rsr/*.json): its status and message.</summary>
        public RemoteServiceRequestMobileStatusModel RsrAnswer(string rsrId) =>
            Read<RemoteServiceRequestMobileStatusModel>("rsr", null).LastOrDefault(a => a.RSRID == rsrId);

        public List<RfuRelease> Rfus() => Read<RfuRelease>("rfu", null);

        public List<LiveAssistanceSession> Sessions() => Read<LiveAssistanceSession>("la", null);

        public static bool Names(IEnumerable<HearingInstrumentDataModel> published, IEnumerable<string> hiids) =>
            published != null && published.Any(p => p != null && hiids.Contains(p.HIID));

        private List<T> Read<T>(string kind, Action<T, FileInfo> complete)
        {
            var result = new List<T>();
            var folder = Path.Combine(_folder, kind);
            if (!Directory.Exists(folder))
            {
                return result;
            }

            foreach (var file in new DirectoryInfo(folder).GetFiles("*.json").OrderBy(f => f.Name))
            {
                try
                {
                    var json = JObject.Parse(File.ReadAllText(file.FullName));
                    if (json["PackageData"] is JContainer package)
                    {
                        json["PackageData"] = package.ToString(Formatting.None);
                    }

                    var item = json.ToObject<T>();
                    complete?.Invoke(item, file);
                    result.Add(item);
                }
                catch (Exception e) when (e is JsonException || e is IOException)
                {
                    Console.WriteLine("Skipping {0}: {1}", file.FullName, e.Message);
                }
            }

            return result;
        }
    }
}
