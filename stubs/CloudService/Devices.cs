// Stand-in for the maker's cloud service: phones and their instruments (registration, challenge, pairing, service flags) and the wearer's consent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using Newtonsoft.Json;

namespace CloudService
{
    /// <summary>The instruments a call names in its cookies, in each of the forms the app uses.</summary>
    internal static class Named
    {
        /// <summary>RightHIID, RightBTAddress, RightFittingID (or RightLastFittedID), and Left….</summary>
        public static List<HearingInstrumentDataModel> Sided(Call call) =>
            Read(call, ("Right", "", EarSide.Right), ("Left", "", EarSide.Left));

        /// <summary>HIID_1, BTAddress_1, FittingID_1 (the right instrument), and _2 (the left one).</summary>
        public static List<HearingInstrumentDataModel> Numbered(Call call) =>
            Read(call, ("", "_1", EarSide.Right), ("", "_2", EarSide.Left));

        /// <summary>HIID, BTAddress, LastFittedID.</summary>
        public static List<HearingInstrumentDataModel> Single(Call call) =>
            Read(call, ("", "", EarSide.None));

        public static List<string> HIIDs(IEnumerable<HearingInstrumentDataModel> instruments) =>
            (instruments ?? Enumerable.Empty<HearingInstrumentDataModel>()).Where(h => h?.HIID != null).Select(h => h.HIID).Distinct().ToList();

        private static List<HearingInstrumentDataModel> Read(Call call, params (string Prefix, string Suffix, EarSide Side)[] forms)
        {
            var result = new List<HearingInstrumentDataModel>();
            foreach (var (prefix, suffix, side) in forms)
            {
                var hiid = call.Cookie(prefix + "HIID" + suffix);
                if (hiid != null)
                {
                    ulong.TryParse(call.Cookie(prefix + "FittingID" + suffix) ?? call.Cookie(prefix + "LastFittedID" + suffix), out var fitting);
                    result.Add(new HearingInstrumentDataModel { HIID = hiid, BTAddress = call.Cookie(prefix + "BTAddress" + suffix), EarSide = side, LastFittedID = fitting });
                }
            }

            return result;
        }
    }

    /// <summary>The body of POST and PUT patient, as the app writes it.</summary>
    internal sealed class PatientRequest
    {
        public string DeviceID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

        public ConsentModel ConsentDetails { get; set; }

        public string UpdateAction { get; set; }
    }

    internal sealed class Devices
    {
        private static readonly ConsentStatus[] Agreed = { ConsentStatus.Yes, ConsentStatus.Approved, ConsentStatus.Patient_Agreed, ConsentStatus.Hearing_Professional_Agreed, ConsentStatus.Renewed, ConsentStatus.Downloaded };

        private readonly Store _store;
        private readonly Clinic _clinic;

        public Devices(Store store, Clinic clinic)
        {
            _store = store;
            _clinic = clinic;
        }

        public void Map(CloudServer server)
        {
            server.Map("GET", "gnos/api/device/initialize", Initialize);
            server.Map("GET", "gnos/api/device/challenge", Challenge);
            server.Map("POST", "gnos/api/device/register", Register);
            server.Map("PUT", "gnos/api/device/register", Update);
            server.Map("POST", "gnos/api/device/hi", RegisterInstruments);
            server.Map("PUT", "gnos/api/hi/cochlearpairing", Pair);
            server.Map("GET", "gnos/api/telekey", call => _clinic.Sessions().Any(s => !s.Ended && Clinic.Names(s.HearingInstruments, Named.HIIDs(Named.Single(call)))));
            server.Map("GET", "gnos/api/ros", Ros);
            server.Map("GET", "gnos/api/consent", LatestConsent);
            server.Map("GET", "gnos/api/patient", PatientConsent);
            server.Map("POST", "gnos/api/patient", SubmitPatient);
            server.Map("PUT", "gnos/api/patient", UpdatePatient);
        }

        public static ServiceResponse Ok() => new ServiceResponse { Status = 200 };

        /// <summary>The wearer's consent as the app reads it; an agreed consent past its date reads Expired.</summary>
        public ConsentModel ConsentOf(Patient patient, bool withText)
        {
            var status = patient.Status == ConsentStatus.Approved && patient.ExpirationDate <= DateTimeOffset.UtcNow ? ConsentStatus.Expired : patient.Status;
            return new ConsentModel
            {
                ConsentID = patient.ConsentID,
                Status = status,
                ConsentType = patient.ConsentType,
                OptionalConsents = patient.OptionalConsents,
                ConsentPackage = withText && patient.ConsentID != null && _store.ConsentTexts.TryGetValue(patient.ConsentID, out var text) ? text : null,
                IsNewVersionAvailable = patient.ConsentID != null && patient.ConsentID != CurrentConsent().Version,
                AcceptedDate = patient.AcceptedDate,
                ExpirationDate = patient.ExpirationDate,
            };
        }

        /// <summary>
        /// Refuses a remote service for instruments whose wearer has no valid consent, with the
        /// consent state as the code (the app asks the wearer for consent then).
        /// </summary>
        public void RequireConsent(IEnumerable<string> hiids)
        {
            var patient = _store.PatientOf(hiids);
            var consent = patient == null ? null : ConsentOf(patient, false);
            if (consent?.Status == ConsentStatus.Expired)
            {
                throw new CloudError(HttpStatusCode.Forbidden, "1", "The consent has expired");
            }

            if (consent?.IsNewVersionAvailable == true)
            {
                throw new CloudError(HttpStatusCode.Forbidden, "2", "A new consent version must be accepted");
            }

            if (consent?.Status != ConsentStatus.Approved)
            {
                throw new CloudError(HttpStatusCode.Forbidden, "4", "No consent is given for these instruments");
            }
        }

        private (string Version, string Text) CurrentConsent()
        {
            var consent = _clinic.Consent();
            _store.ConsentTexts[consent.Version] = consent.Text;
            return consent;
        }

        private object Initialize(Call call)
        {
            var instruments = Named.Sided(call);
            var fittedBy = new FittedBy { HcpUserId = call.Cookie("hcpUserId"), StoreId = call.Cookie("storeId"), FswPatientGuid = call.Cookie("fswPatientGuid") };
            foreach (var hi in instruments)
            {
                if (fittedBy.HcpUserId != null || fittedBy.StoreId != null || fittedBy.FswPatientGuid != null)
                {
                    if (!_store.FittedBy.ContainsKey(hi.HIID))
                    {
                        Console.WriteLine("Instrument {0}: fitted by HCP user {1}, store {2}, for patient {3}", hi.HIID, fittedBy.HcpUserId, fittedBy.StoreId, fittedBy.FswPatientGuid);
                    }

                    _store.FittedBy[hi.HIID] = fittedBy;
                }

                var known = _store.Instruments.TryGetValue(hi.HIID, out var instrument);
                hi.IsRFTEnabled = known && instrument.Model.IsRFTEnabled;
                // A firmware release the clinic published for the instrument enables RFU for it.
                hi.IsRFUEnabled = (known && instrument.Model.IsRFUEnabled) || _clinic.Rfus().Any(r => Clinic.Names(r.HearingInstruments, new[] { hi.HIID }));
            }

            var patient = _store.PatientOf(Named.HIIDs(instruments));
            return new MobileInitializationInfo
            {
                GlobalROSIndicator = _store.Settings.GlobalROSIndicator,
                GlobalRFUIndicator = _store.Settings.GlobalRFUIndicator,
                HearingInstruments = instruments,
                Consent = patient == null ? null : ConsentOf(patient, false),
            };
        }

        /// <summary>
        /// A new challenge for the phone's instruments, kept with the phone's licence (an hour) so
        /// their answers can be checked.
        /// </summary>
        private object Challenge(Call call)
        {
            var challenge = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            var given = _store.Licences[call.Session.Licence].Challenges;
            foreach (var old in given.Where(c => c.Value < DateTimeOffset.UtcNow.AddHours(-1)).ToList())
            {
                given.Remove(old.Key);
            }

            given[challenge] = DateTimeOffset.UtcNow;
            return new HiChallengeModel { Challenge = challenge };
        }

        /// <summary>
        /// Refuses instruments that did not answer a challenge given to the phone: an instrument
        /// answers with a status byte and the challenge's SHA-256 digest, which the app passes on
        /// without the status byte.
        /// </summary>
        private void CheckAnswers(Call call, IEnumerable<HearingInstrumentDataModel> instruments)
        {
            var answers = _store.Licences[call.Session.Licence].Challenges.Keys
                .Select(c => Convert.ToBase64String(SHA256.HashData(Convert.FromBase64String(c)))).ToHashSet();
            var wrong = instruments.FirstOrDefault(h => h?.HIID != null && !answers.Contains(h.Challenge));
            if (wrong != null)
            {
                Console.WriteLine("Instrument {0} answered the challenge wrongly: {1}", wrong.HIID, wrong.Challenge ?? "no answer");
                throw new CloudError(HttpStatusCode.Forbidden, "Challenge", "The instrument's answer to the challenge is wrong");
            }
        }

        private object Register(Call call)
        {
            var request = call.Read<MobileDeviceWithHearingInstruments>();
            if (request.HearingInstruments == null || request.HearingInstruments.Count == 0)
            {
                throw CloudError.BadRequest("A phone is registered with its hearing instruments");
            }

            CheckAnswers(call, request.HearingInstruments);
            var id = request.DeviceID != null && _store.Devices.ContainsKey(request.DeviceID) ? request.DeviceID : _store.NewId("device");
            var info = JsonConvert.DeserializeObject<MobileDevice>(call.Body);
            info.DeviceID = id;
            _store.Devices[id] = new Device { Info = info, Registered = DateTimeOffset.UtcNow };
            KeepInstruments(id, request.HearingInstruments);
            request.DeviceID = id;
            return request;
        }

        /// <summary>Changes what the body holds (a null leaves a field as it is), and the instruments when it lists them.</summary>
        private object Update(Call call)
        {
            var request = call.Read<MobileDeviceWithHearingInstruments>();
            var device = DeviceOf(request.DeviceID);
            CheckAnswers(call, request.HearingInstruments ?? new List<HearingInstrumentDataModel>());
            JsonConvert.PopulateObject(call.Body, device.Info, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            if (request.HearingInstruments?.Count > 0)
            {
                KeepInstruments(device.Info.DeviceID, request.HearingInstruments);
            }

            return Ok();
        }

        private object RegisterInstruments(Call call)
        {
            var request = call.Read<MobileDeviceWithHearingInstruments>();
            DeviceOf(request.DeviceID);
            CheckAnswers(call, request.HearingInstruments ?? throw CloudError.BadRequest("No hearing instruments"));
            KeepInstruments(request.DeviceID, request.HearingInstruments);
            return Ok();
        }

        private object Pair(Call call)
        {
            var pairing = call.Read<CochlearPairingInfoModel>();
            if (pairing.HIID == null || !_store.Instruments.TryGetValue(pairing.HIID, out var instrument))
            {
                throw CloudError.NotFound("The instrument is not registered");
            }

            instrument.Pairing = pairing;
            return Ok();
        }

        /// <summary>The service offers ROS (no cookies), or offers it for one instrument: registered, fine tuning on, consent given.</summary>
        private object Ros(Call call)
        {
            var named = Named.Single(call);
            if (named.Count == 0)
            {
                return _store.Settings.GlobalROSIndicator;
            }

            var patient = _store.PatientOf(Named.HIIDs(named));
            return _store.Settings.GlobalROSIndicator
                && _store.Instruments.TryGetValue(named[0].HIID, out var instrument) && instrument.Model.IsRFTEnabled
                && patient != null && ConsentOf(patient, false) is var consent && consent.Status == ConsentStatus.Approved && !consent.IsNewVersionAvailable;
        }

        /// <summary>The consent text offered now, with the wearer's answer to it if they gave one.</summary>
        private object LatestConsent(Call call)
        {
            var (version, text) = CurrentConsent();
            var patient = PatientOf(call, null);
            var current = patient?.ConsentID == version ? ConsentOf(patient, false) : null;
            return new ConsentModel
            {
                ConsentID = version,
                ConsentPackage = text,
                Status = current?.Status ?? ConsentStatus.WaitingForApproval,
                ConsentType = patient == null ? ConsentTypes.NewConsent : current?.ConsentType ?? ConsentTypes.VersionUpdate,
                IsNewVersionAvailable = patient != null && current == null,
                OptionalConsents = patient?.OptionalConsents,
                AcceptedDate = current?.AcceptedDate ?? default,
                ExpirationDate = current?.ExpirationDate ?? default,
            };
        }

        private object PatientConsent(Call call)
        {
            var patient = PatientOf(call, null);
            return patient == null
                ? new ConsentModel { Status = ConsentStatus.NoConsent, ConsentType = ConsentTypes.NewConsent }
                : ConsentOf(patient, !string.Equals(call.Cookie("includeConsent"), "false", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The wearer answers the consent: a new patient for instruments no one wears yet.</summary>
        private object SubmitPatient(Call call)
        {
            var request = call.Read<PatientRequest>();
            var patient = PatientOf(call, request);
            if (patient == null)
            {
                patient = new Patient { PatientID = _store.NewId("patient"), ConsentType = ConsentTypes.NewConsent };
                _store.Patients[patient.PatientID] = patient;
            }

            patient.FirstName = request.FirstName ?? patient.FirstName;
            patient.LastName = request.LastName ?? patient.LastName;
            patient.Language = request.Language ?? patient.Language;
            patient.HIIDs = patient.HIIDs.Union(Named.HIIDs(request.HearingInstruments)).ToList();
            if (patient.HIIDs.Count == 0)
            {
                _store.Patients.Remove(patient.PatientID);
                throw CloudError.BadRequest("A consent is given for hearing instruments");
            }

            if (request.DeviceID != null && !patient.DeviceIDs.Contains(request.DeviceID))
            {
                patient.DeviceIDs.Add(request.DeviceID);
            }

            Answer(patient, request.ConsentDetails);
            Console.WriteLine("Consent {0} of {1} for {2}: {3}", patient.ConsentID, patient.PatientID, string.Join(", ", patient.HIIDs), patient.Status);
            return new PatientModel
            {
                PatientID = patient.PatientID,
                FirstName = patient.FirstName,
                LastName = patient.LastName,
                LanguageCode = patient.Language,
                Consent = ConsentOf(patient, false),
                HearingInstruments = request.HearingInstruments,
            };
        }

        /// <summary>A later answer (a status, or the optional consents alone) from a wearer the service knows.</summary>
        private object UpdatePatient(Call call)
        {
            var request = call.Read<PatientRequest>();
            var patient = PatientOf(call, request) ?? throw CloudError.NotFound("No consent is kept for these instruments");
            if (request.UpdateAction == "OptionalConsents")
            {
                patient.OptionalConsents = request.ConsentDetails?.OptionalConsents;
            }
            else
            {
                Answer(patient, request.ConsentDetails);
            }

            return Ok();
        }

        private void Answer(Patient patient, ConsentModel answer)
        {
            CurrentConsent();
            if (answer?.ConsentID == null || !_store.ConsentTexts.ContainsKey(answer.ConsentID))
            {
                throw CloudError.BadRequest("The answer names no consent this service offered");
            }

            if (patient.ConsentID != null)
            {
                patient.ConsentType = patient.ConsentID == answer.ConsentID ? ConsentTypes.ConsentUpdate : ConsentTypes.VersionUpdate;
            }

            patient.ConsentID = answer.ConsentID;
            patient.Status = Agreed.Contains(answer.Status) ? ConsentStatus.Approved : answer.Status;
            if (patient.Status == ConsentStatus.Approved)
            {
                patient.AcceptedDate = DateTimeOffset.UtcNow;
                patient.ExpirationDate = patient.AcceptedDate.AddDays(_store.Settings.ConsentDays);
            }

            if (answer.OptionalConsents != null)
            {
                patient.OptionalConsents = answer.OptionalConsents;
            }
        }

        /// <summary>The wearer of the instruments the call names, in its cookies or body, or of its phone.</summary>
        private Patient PatientOf(Call call, PatientRequest request)
        {
            var hiids = Named.HIIDs(Named.Sided(call).Concat(Named.Single(call)).Concat(request?.HearingInstruments ?? new List<HearingInstrumentDataModel>()));
            var deviceId = request?.DeviceID ?? call.Cookie("DeviceID");
            if (deviceId != null && _store.Devices.TryGetValue(deviceId, out var device))
            {
                hiids.AddRange(device.HIIDs);
            }

            return _store.PatientOf(hiids);
        }

        private Device DeviceOf(string deviceId) =>
            deviceId != null && _store.Devices.TryGetValue(deviceId, out var device) ? device : throw CloudError.NotFound("The phone is not registered");

        private void KeepInstruments(string deviceId, List<HearingInstrumentDataModel> instruments)
        {
            _store.Devices[deviceId].HIIDs = Named.HIIDs(instruments);
            foreach (var hi in instruments.Where(h => h?.HIID != null))
            {
                if (!_store.Instruments.TryGetValue(hi.HIID, out var instrument))
                {
                    _store.Instruments[hi.HIID] = instrument = new Instrument();
                }

                hi.Challenge = null;
                instrument.Model = hi;
                instrument.DeviceID = deviceId;
                if (!instrument.Fittings.Contains(hi.LastFittedID))
                {
                    instrument.Fittings.Add(hi.LastFittedID);
                }

                Console.WriteLine("Phone {0}: {1} instrument {2} (serial {3}, fitting {4})", deviceId, hi.EarSide, hi.HIID, hi.SerialNumber, hi.LastFittedID);
            }

            var patient = _store.PatientOf(Named.HIIDs(instruments));
            if (patient != null && !patient.DeviceIDs.Contains(deviceId))
            {
                patient.DeviceIDs.Add(deviceId);
            }
        }
    }
}
