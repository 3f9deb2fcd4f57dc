// Stand-in for the maker's cloud service: remote service requests, fine tunings and their ratings, firmware updates, and the uploads (ADL, DHR, transducer).
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudService
{
    internal sealed class RemoteServices
    {
        private readonly Store _store;
        private readonly Clinic _clinic;
        private readonly Devices _devices;

        public RemoteServices(Store store, Clinic clinic, Devices devices)
        {
            _store = store;
            _clinic = clinic;
            _devices = devices;
        }

        public void Map(CloudServer server)
        {
            server.Map("POST", "gnos/api/rsr", SubmitRsr);
            server.Map("GET", "gnos/api/rsr", RsrStatus);
            server.Map("GET", "gnos/api/hi/rsr", Rsrs);
            server.Map("GET", "gnos/api/hi/rft", Rfts);
            server.Map("GET", "gnos/api/rft", Rft);
            server.Map("PUT", "gnos/api/rft", SetRftStatus);
            server.Map("GET", "gnos/api/rft/ratings", Rating);
            server.Map("PUT", "gnos/api/rft/ratings", Rate);
            server.Map("GET", "gnos/api/hi/rfu", Rfus);
            server.Map("POST", "gnos/api/hi/rfu", SetRfuStatus);
            server.Map("GET", "gnos/api/rfu/package", RfuPackage);
            server.Map("GET", "gnos/api/rfu", ReleaseNotes);
            server.Map("POST", "gnos/api/adl", call => Keep(call, "adl"));
            server.Map("POST", "gnos/api/dhr", call => Keep(call, "dhr"));
            server.Map("POST", "tdc/api/transducer", call => Keep(call, "transducer"));
        }

        /// <summary>Keeps the request as sent, and answers with its id, status and an auto-reply.</summary>
        private object SubmitRsr(Call call)
        {
            var package = call.Read<string>();
            var instruments = Assigned(package);
            if (instruments.Count == 0)
            {
                throw CloudError.BadRequest("The request names no hearing instrument");
            }

            _devices.RequireConsent(Named.HIIDs(instruments));
            var received = DateTimeOffset.UtcNow;
            var rsr = new RemoteServiceRequestDataModel
            {
                RSRID = _store.NewId("rsr"),
                RSRStatus = RSRStatus.Sent,
                Description = (string)JObject.Parse(package).SelectToken("Metadata.PackageInformation.Description"),
                ReceivedDate = received,
                HearingInstruments = instruments,
            };
            rsr.AutoReplyMsg = $"Your request \"{rsr.Description}\" ({rsr.RSRID}) reached your hearing care professional on {received:d MMMM yyyy, HH:mm} UTC.";
            _store.Rsrs[rsr.RSRID] = new Rsr { Model = rsr, Package = package };
            Console.WriteLine("RSR {0} \"{1}\" for {2}", rsr.RSRID, rsr.Description, string.Join(", ", Named.HIIDs(instruments)));
            return rsr;
        }

        private object RsrStatus(Call call)
        {
            var hiid = call.Cookie("HIID");
            if (call.Cookie("id") == null || !_store.Rsrs.TryGetValue(call.Cookie("id"), out var rsr) || (hiid != null && !Clinic.Names(rsr.Model.HearingInstruments, new[] { hiid })))
            {
                throw CloudError.NotFound("No such request for this instrument");
            }

            var answered = Answered(rsr);
            return new RemoteServiceRequestMobileStatusModel
            {
                RSRID = answered.RSRID,
                RSRStatus = answered.RSRStatus,
                DispenserMsg = answered.DispenserMsg,
                RSRPackage = string.Equals(call.Cookie("includeRSRPackage"), "true", StringComparison.OrdinalIgnoreCase) ? rsr.Package : null,
            };
        }

        private object Rsrs(Call call)
        {
            var hiids = Named.HIIDs(Named.Sided(call));
            return new RemoteServiceRequestDataModelCollection
            {
                RSRs = _store.Rsrs.Values.Where(r => Clinic.Names(r.Model.HearingInstruments, hiids)).Select(Answered).OrderBy(r => r.ReceivedDate).ToList(),
            };
        }

        /// <summary>The request with the clinic's answer (rsr/*.json), if it gave one: answered means closed unless it says otherwise.</summary>
        private RemoteServiceRequestDataModel Answered(Rsr rsr)
        {
            var model = JsonConvert.DeserializeObject<RemoteServiceRequestDataModel>(JsonConvert.SerializeObject(rsr.Model));
            var answer = _clinic.RsrAnswer(model.RSRID);
            if (answer != null)
            {
                model.DispenserMsg = answer.DispenserMsg;
                model.RSRStatus = answer.RSRStatus == RSRStatus.Undefined ? RSRStatus.Closed : answer.RSRStatus;
            }

            return model;
        }

        /// <summary>The fine tunings the clinic published for the instruments; listing one sends it to the app.</summary>
        private object Rfts(Call call)
        {
            var hiids = Named.HIIDs(Named.Sided(call));
            _devices.RequireConsent(hiids);
            var rfts = _clinic.Rfts().Where(r => Clinic.Names(r.HearingInstruments, hiids)).ToList();
            foreach (var rft in rfts)
            {
                rft.RFTStatus = RftStatusOf(rft);
                if (rft.RFTStatus == RFTStatus.SavedInCloud)
                {
                    _store.RftStatus[rft.RFTID] = rft.RFTStatus = RFTStatus.SentToApp;
                }

                rft.PackageData = null;
            }

            return new RemoteFineTuningDataModelCollection { RFTs = rfts };
        }

        private object Rft(Call call)
        {
            var hiids = Named.HIIDs(Named.Sided(call).Concat(Named.Single(call)));
            var rft = _clinic.Rfts().LastOrDefault(r => r.RFTID == call.Cookie("RFTID") && (hiids.Count == 0 || Clinic.Names(r.HearingInstruments, hiids)))
                ?? throw CloudError.NotFound("No such fine tuning for these instruments");
            _devices.RequireConsent(Named.HIIDs(rft.HearingInstruments));
            rft.RFTStatus = RftStatusOf(rft);
            if (!string.Equals(call.Cookie("includeRFTPackage"), "true", StringComparison.OrdinalIgnoreCase))
            {
                rft.PackageData = null;
            }
            else if (rft.RFTStatus == RFTStatus.SavedInCloud || rft.RFTStatus == RFTStatus.SentToApp)
            {
                _store.RftStatus[rft.RFTID] = rft.RFTStatus = RFTStatus.DownloadedByApp;
            }

            return rft;
        }

        private object SetRftStatus(Call call)
        {
            var update = call.Read<RemoteFineTuningDataModel>();
            if (!_clinic.Rfts().Any(r => r.RFTID == update.RFTID))
            {
                throw CloudError.NotFound("No such fine tuning");
            }

            _store.RftStatus[update.RFTID] = update.RFTStatus;
            Console.WriteLine("RFT {0}: {1}", update.RFTID, update.RFTStatus);
            return Devices.Ok();
        }

        /// <summary>The status the app last set, else the clinic's (a deleted one), else saved in the cloud.</summary>
        private RFTStatus RftStatusOf(RemoteFineTuningDataModel rft) =>
            _store.RftStatus.TryGetValue(rft.RFTID, out var status) ? status : rft.RFTStatus != RFTStatus.Undefined ? rft.RFTStatus : RFTStatus.SavedInCloud;

        /// <summary>
        /// The wearer's rating of the fitting the instruments carry. An unrated fitting awaits the
        /// wearer's activity: once ADL data of that fitting has come in, the rating is asked for.
        /// </summary>
        private object Rating(Call call)
        {
            var instruments = Named.Sided(call);
            var hiids = Named.HIIDs(instruments);
            _devices.RequireConsent(hiids);
            if (_store.Ratings.TryGetValue(FittingKey(instruments), out var rating))
            {
                return rating;
            }

            var fittings = instruments.Select(h => h.HIID + ":" + h.LastFittedID).ToList();
            return new RemoteFineTuningRatingsModel
            {
                HearingInstruments = instruments,
                Status = _store.Uploads.Any(u => u.Kind == "adl" && u.Fittings.Intersect(fittings).Any()) ? RFTRatingsStatus.RemindLater : RFTRatingsStatus.AWAITING_ACTIVITY,
                IsFirstFit = instruments.All(h => !_store.Instruments.TryGetValue(h.HIID, out var instrument) || instrument.Fittings.FirstOrDefault() == h.LastFittedID),
            };
        }

        private object Rate(Call call)
        {
            var rating = call.Read<RemoteFineTuningRatingsModel>();
            if (rating.HearingInstruments == null || rating.HearingInstruments.Count == 0)
            {
                throw CloudError.BadRequest("A rating names the instruments of the fitting");
            }

            _store.Ratings[FittingKey(rating.HearingInstruments)] = rating;
            Console.WriteLine("Fitting rating {0}: {1} {2}", FittingKey(rating.HearingInstruments), rating.Status, rating.Value);
            return Devices.Ok();
        }

        private static string FittingKey(IEnumerable<HearingInstrumentDataModel> instruments) =>
            string.Join("|", instruments.OrderBy(h => h.HIID).Select(h => h.HIID + ":" + h.LastFittedID));

        private object Rfus(Call call)
        {
            var instruments = Named.Numbered(call);
            _devices.RequireConsent(Named.HIIDs(instruments));
            return new RemoteFirmwareUpdateDataModelCollection { RFUs = Releases(instruments, null).Select(r => r.Model).ToList() };
        }

        private object RfuPackage(Call call)
        {
            var instruments = Named.Numbered(call);
            _devices.RequireConsent(Named.HIIDs(instruments));
            var (release, model) = Releases(instruments, call.Cookie("RFUID")).FirstOrDefault();
            if (model == null)
            {
                throw CloudError.NotFound("No such firmware update for these instruments");
            }

            model.PackageData = release.PackageData;
            return model;
        }

        private object SetRfuStatus(Call call)
        {
            var update = call.Read<RemoteFirmwareUpdateDataModel>();
            var hiid = update.HearingInstrument?.HIID;
            if (hiid == null || !_clinic.Rfus().Any(r => r.RFUID == update.RFUID && Clinic.Names(r.HearingInstruments, new[] { hiid })))
            {
                throw CloudError.NotFound("No such firmware update for this instrument");
            }

            _store.RfuStatus[update.RFUID + " " + hiid] = update.Status;
            Console.WriteLine("RFU {0} on {1}: {2}", update.RFUID, hiid, update.Status);
            return Devices.Ok();
        }

        /// <summary>The notes of the releases to the firmware version, for each instrument, in the language asked for if written.</summary>
        private object ReleaseNotes(Call call)
        {
            var version = call.Cookie("firmwareVersion");
            var language = call.Cookie("languageCode") ?? "";
            var notes = new List<RFUReleaseNotesDataModel>();
            var releases = _clinic.Rfus();
            foreach (var (release, model) in Releases(Named.Sided(call), null).Where(r => version == null || r.Release.FirmwareVersion == version))
            {
                var text = release.ReleaseNotes.TryGetValue(language, out var exact) ? exact
                    : release.ReleaseNotes.TryGetValue(language.Split('-')[0], out var general) ? general
                    : release.ReleaseNotes.TryGetValue("en", out var english) ? english : release.ReleaseNotes.Values.FirstOrDefault();
                notes.Add(new RFUReleaseNotesDataModel { MarketingInfoId = releases.FindIndex(r => r.RFUID == release.RFUID) + 1, MarketingInfo = text, HearingInstrument = model.HearingInstrument });
            }

            return new RFUReleaseNotesDataModelCollection { ReleaseNotesList = notes };
        }

        /// <summary>The published releases for the instruments, one model per instrument, with the status the app last reported.</summary>
        private IEnumerable<(RfuRelease Release, RemoteFirmwareUpdateDataModel Model)> Releases(List<HearingInstrumentDataModel> instruments, string rfuId)
        {
            foreach (var release in _clinic.Rfus().Where(r => rfuId == null || r.RFUID == rfuId))
            {
                foreach (var hi in instruments.Where(h => Clinic.Names(release.HearingInstruments, new[] { h.HIID })))
                {
                    yield return (release, new RemoteFirmwareUpdateDataModel
                    {
                        RFUID = release.RFUID,
                        FirmwareVersion = release.FirmwareVersion,
                        TargetedFirmwareVersion = release.TargetedFirmwareVersion,
                        RFUType = release.RFUType,
                        Status = _store.RfuStatus.TryGetValue(release.RFUID + " " + hi.HIID, out var status) ? status
                            : Enum.IsDefined(release.Status) ? release.Status : RFUStatus.AvailableForUpdate,
                        HearingInstrument = _store.Instruments.TryGetValue(hi.HIID, out var known) ? known.Model : hi,
                    });
                }
            }
        }

        /// <summary>Keeps an uploaded package as received, noting the instruments and fittings it names.</summary>
        private object Keep(Call call, string kind)
        {
            var package = call.Read<string>();
            var instruments = Assigned(package);
            var upload = _store.KeepUpload(kind, package);
            upload.Fittings = instruments.Select(h => h.HIID + ":" + h.LastFittedID).ToList();
            Console.WriteLine("Upload {0} for {1}", upload.File, string.Join(", ", upload.Fittings));
            return Devices.Ok();
        }

        /// <summary>The instruments a remote package (RSR, ADL, DHR, transducer) assigns its payloads to.</summary>
        private static List<HearingInstrumentDataModel> Assigned(string package)
        {
            JToken assignments;
            try
            {
                assignments = JObject.Parse(package ?? "").SelectToken("Metadata.PayloadAssignments");
            }
            catch (JsonException e)
            {
                throw CloudError.BadRequest("The package is not valid JSON: " + e.Message);
            }

            return (assignments?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                .Where(a => a["HearingInstrumentID"]?.Type == JTokenType.String)
                .GroupBy(a => (string)a["HearingInstrumentID"])
                .Select(a => new HearingInstrumentDataModel
                {
                    HIID = a.Key,
                    BTAddress = (string)a.First()["BleAddress"],
                    EarSide = a.First()["Side"]?.ToObject<EarSide>() ?? EarSide.None,
                    LastFittedID = a.First()["FittingSessionID"]?.ToObject<ulong>() ?? 0,
                })
                .ToList();
        }
    }
}
