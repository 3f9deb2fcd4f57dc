/*
 * Tests the cloud manager against a local TestCloudServer through CloudRig. Each test routes
 * requests by path to a status and body, then starts a manager with StartAsync. It drives
 * registration, live assistance, remote fine tuning, ratings, consent or transducer calls, and
 * checks both the results and the requests the server recorded, with their method, body, headers
 * and cookies. The rig's persistence keeps registration state between starts, so a second
 * StartAsync acts as an app restart that sees what the first left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Cloud;
using Cloud.Extensions;
using Common;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.HardwareExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Gandalf.Tests.Cloud.CloudRig;

namespace Gandalf.Tests.Cloud
{
    [Collection(CloudManagerCollection.Name)]
    public class CloudManagerTests
    {
        /// <summary>
        /// The right instrument's id as sent to the cloud: the base64 of 20 bytes, the first 0x22
        /// and the rest zero.
        /// </summary>
        private static readonly string RightHIID = Convert.ToBase64String(new byte[] { 0x22 }.Concat(new byte[19]).ToArray());

        /// <summary>
        /// A service answer with status 200, used as the body of routes that accept an update.
        /// </summary>
        private static string ServiceOk => Json(new ServiceResponse { Status = 200 });

        [Fact]
        public async Task RegisteringTheAppRegistersThePhoneWithTheChallengedInstrumentsAndKeepsItsId()
        {
            // These routes cover a first registration; the initialize answer sets
            // GlobalROSIndicator, which is checked below as IsRosEnabled.
            using var rig = new CloudRig(r => r.Path switch
            {
                "gnos/api/device/initialize" => (200, Json(new MobileInitializationInfo
                {
                    GlobalROSIndicator = true,
                    HearingInstruments = new List<HearingInstrumentDataModel>(),
                    Consent = new ConsentModel { ConsentID = "c1", Status = ConsentStatus.Approved, ConsentType = ConsentTypes.NewConsent },
                })),
                "gnos/api/device/challenge" => (200, Json(new HiChallengeModel { Challenge = "AQID" })),
                "gnos/api/device/register" => (200, Json(new MobileDeviceWithHearingInstruments { DeviceID = "device-7" })),
                "gnos/api/telekey" => (200, "false"),
                "rdv/api/hi/la/status" => (200, Json(new HIDataModelCollection { HIs = new List<HIDataModel>() })),
                "gnos/api/hi/cochlearpairing" => (200, ServiceOk),
                _ => null,
            });
            // StartAsync builds the manager over the rig's server and persistence.
            var manager = await rig.StartAsync();

            await manager.RegisterAppAsync(manager.CurrentRegistrationInfo);

            Assert.Equal("device-7", manager.MobileDeviceId);
            // The id is stored per configuration as well as held by the manager.
            Assert.Equal("device-7", rig.Persistence.GetMobileDeviceID(rig.Configuration.Configuration));
            Assert.True(manager.Register.IsRosEnabled);
            var register = rig.Server.Requests.Single(r => r.Path == "gnos/api/device/register");
            var device = JsonConvert.DeserializeObject<MobileDeviceWithHearingInstruments>(register.Body);
            Assert.Equal(("push-1", "4.2"), (device.PNSHandle, device.AppVersion));
            // The register body carries two challenges, one per hearing instrument entry, and no
            // separate gnos/api/device/hi call follows a first registration.
            Assert.Equal(new[] { "EQE=", "IgE=" }, device.HearingInstruments.Select(h => h.Challenge));
            Assert.DoesNotContain(rig.Server.Requests, r => r.Path == "gnos/api/device/hi");
        }

        [Fact]
        public async Task ANewPushHandleAndLanguageReachTheCloudThoughTheFittingIsUnchanged()
        {
            // Registration answers a POST to register with the new id and any other method with
            // ServiceOk, so the update below succeeds.
            using var rig = new CloudRig(Registration);
            var manager = await rig.StartAsync();
            await manager.RegisterAppAsync(manager.CurrentRegistrationInfo);

            // what the cloud was last told differs from the phone's handle and language now
            rig.Persistence.SetPNSHandle(rig.Configuration.Configuration, "push-0");
            rig.Persistence.SetUILanguage(rig.Configuration.Configuration, "en");
            // With the stored values now older than the phone's, the second registration has to
            // send PUT updates with the current handle and language.
            await manager.RegisterAppAsync(manager.CurrentRegistrationInfo);

            var updates = rig.Server.Requests.Where(r => r.Method == "PUT" && r.Path == "gnos/api/device/register")
                .Select(r => JsonConvert.DeserializeObject<MobileDevice>(r.Body)).ToList();
            Assert.Contains(updates, d => d.PNSHandle == "push-1");
            Assert.Contains(updates, d => d.Language == "da");
        }

        [Fact]
        public async Task APairingTheCloudDidNotTakeIsSentAgainAtTheNextUpdate()
        {
            var pairingUp = false;
            // The pairing service fails with 500 until pairingUp is set; every other path uses
            // Registration.
            using var rig = new CloudRig(r => r.Path == "gnos/api/hi/cochlearpairing" ? (pairingUp ? 200 : 500, ServiceOk) : Registration(r));
            var manager = await rig.StartAsync();
            await manager.RegisterAppAsync(manager.CurrentRegistrationInfo);

            // the service is back and the clinic fits the left instrument anew: the next start updates
            pairingUp = true;
            // A new LastFittedId on the left instrument gives the restart a changed fitting, so it
            // sends an update.
            rig.Left.Fake.Returns["LastFittedId"] = 0x5F00000001020305UL;
            var restarted = await rig.StartAsync();
            await restarted.RegisterAppAsync(restarted.CurrentRegistrationInfo);

            var pairings = rig.Server.Requests.Where(r => r.Path == "gnos/api/hi/cochlearpairing").Select(r => JsonConvert.DeserializeObject<CochlearPairingInfoModel>(r.Body).HIID).ToList();
            // The first pairing's HIID appears twice: the failed pairing was kept and sent again
            // with the update.
            Assert.Equal(2, pairings.Count(h => h == pairings[0]));
        }

        [Fact]
        public async Task TheAgentTakesItsAddressSubscriptionKeyAndAppHeadersFromTheConfiguration()
        {
            using var rig = new CloudRig(r => r.Path == "rdv/api/hi/la/status"
                ? (200, Json(new HIDataModelCollection { HIs = new List<HIDataModel> { new HIDataModel { HIID = "R", IsLAEnabled = true } } }))
                : null);
            var manager = await rig.StartAsync();

            var status = await manager.Rendezvous.GetLiveAssistanceStatusAsync("R", "RB", "L", "LB");

            Assert.True(status.HIs.Single().IsLAEnabled);
            var requests = rig.Server.Requests;
            // Before its first call the agent fetches a licence and then a token, one of each.
            Assert.Equal(new[] { "gnos/api/license", "gnos/api/device/token", "rdv/api/hi/la/status" }, requests.Select(r => r.Path));
            var call = requests.Last();
            Assert.Equal(("sub-key", "4.2", "app.package", "Android"),
                         (call.Headers["X-GN-Subscription-Key"], call.Headers["App_Version"], call.Headers["App_Instance"], call.Headers["App_Manufacturer"]));
            // The licence is stored under the server's URL.
            Assert.Equal("licence", rig.Persistence.GetLicense(rig.Server.Url));
        }

        [Fact]
        public async Task ANewCloudUrlInTheConfigurationSendsTheNextCallsThere()
        {
            var noOne = Json(new HIDataModelCollection { HIs = new List<HIDataModel>() });
            using var rig = new CloudRig(r => (200, noOne));
            using var other = new TestCloudServer(r => r.Path switch
            {
                "gnos/api/license" => (200, Json(new ClientLicense { License = "other" })),
                "gnos/api/device/token" => (200, Json(new Token { AccessToken = "b1", ExpirationDate = DateTimeOffset.UtcNow.AddHours(1) })),
                "rdv/api/hi/la/status" => (200, noOne),
                _ => (500, null),
            });
            var manager = await rig.StartAsync();
            await manager.Rendezvous.GetLiveAssistanceStatusAsync("R", "RB", "L", "LB");

            var configuration = rig.Configuration.Configuration;
            configuration.CloudUrl = other.Url;
            // The changed configuration is assigned back to the rig so that the manager sees the
            // new CloudUrl.
            rig.Configuration.Configuration = configuration;
            await manager.Rendezvous.GetLiveAssistanceStatusAsync("R", "RB", "L", "LB");

            // The other server's status call carries the token that server issued, and the first
            // server saw only the earlier call.
            Assert.Equal("Bearer b1", Assert.Single(other.Requests, r => r.Path == "rdv/api/hi/la/status").Headers["Authorization"]);
            Assert.Single(rig.Server.Requests, r => r.Path == "rdv/api/hi/la/status");
            // the manager registers again at the new address; that attempt ends at the failing service
            await WaitUntil(() => other.Requests.Any(r => r.Path == "gnos/api/device/initialize"));
        }

        [Fact]
        public async Task CallsAreRefusedOfflineUnregisteredOrWithoutConsent()
        {
            // Each refusal below comes from the manager before any request is made: the final
            // check finds the server's list empty.
            using var rig = new CloudRig(r => null);
            var manager = await rig.StartAsync();

            var unregistered = await Assert.ThrowsAsync<CloudException>(() => manager.RFT.GetRFTDataItemsAsync());
            Assert.Contains("registration", unregistered.Message);

            // A seeded registration with ROS marked unavailable moves the refusal to missing
            // consent; a new start picks up the seeded state.
            rig.SeedRegistration();
            rig.Persistence.SetRosAvailable(rig.Configuration.Configuration, false);
            manager = await rig.StartAsync();
            var noConsent = await Assert.ThrowsAsync<CloudException>(() => manager.RFT.GetRFTDataItemsAsync());
            Assert.Contains("ROS Consent", noConsent.Message);

            rig.Network.Returns["IsNetworkAvailable"] = false;
            await Assert.ThrowsAsync<NoNetworkException>(() => manager.RFT.GetRFTDataItemsAsync());
            Assert.Empty(rig.Server.Requests);
        }

        [Fact]
        public async Task TheFineTuningsOfBothInstrumentsAreListedWithTheAppsStatus()
        {
            using var rig = new CloudRig(r => r.Path == "gnos/api/hi/rft"
                ? (200, Json(new RemoteFineTuningDataModelCollection { RFTs = new List<RemoteFineTuningDataModel>
                  {
                      new RemoteFineTuningDataModel { RFTID = "rft-1", Description = "louder", RFTStatus = CyveZo.XPlatform.CloudCommonData.RFTStatus.SentToApp },
                  } }))
                : null);
            // Seeding the registration before the start lets the RFT call pass the registration
            // and consent checks.
            rig.SeedRegistration();
            var manager = await rig.StartAsync();

            var items = await manager.RFT.GetRFTDataItemsAsync();

            var item = Assert.Single(items);
            // The cloud's RFTStatus is mapped to the app's Cloud.RFTStatus of the same name.
            Assert.Equal(("rft-1", "louder", global::Cloud.RFTStatus.SentToApp), (item.RFTID, item.Description, item.RFTStatus));
            // The list request identifies the right instrument by cookie.
            Assert.Equal(RightHIID, rig.Server.Requests.Last().Cookies["RightHIID"]);
        }

        [Fact]
        public async Task AFineTuningPackageWhoseAuthenticationCannotBeVerifiedIsRefused()
        {
            // The package carries authentication packages of 300 zero bytes, which cannot be
            // verified.
            var package = new RemoteFineTuningPackage { PackageDescription = "from the dispenser" };
            package.AddRemoteFineTuningData(new RemoteFineTuningPackageData
            {
                RftType = RemotePackageDataTypeRFT.Update,
                PayLoadContent = Json(new byte[] { 1, 2, 3 }),
                RFTInitialAuthenticationPackage = Convert.ToBase64String(new byte[300]),
                RFTFinalAuthenticationPackage = Convert.ToBase64String(new byte[300]),
            });
            using var rig = new CloudRig(r => r.Path == "gnos/api/rft"
                ? (200, Json(new RemoteFineTuningDataModel { RFTID = "rft-1", PackageData = package.SerializeData() }))
                : null);
            rig.SeedRegistration();
            var manager = await rig.StartAsync();

            await Assert.ThrowsAsync<SecurityException>(() => manager.RFT.GetRFTDataAsync("rft-1"));
            // The package was fetched with the RFTID cookie before being refused.
            Assert.Equal("rft-1", rig.Server.Requests.Last().Cookies["RFTID"]);
        }

        [Fact]
        public async Task AStatusTheServiceDidNotTakeIsKeptAndSentAfterARestart()
        {
            var serviceUp = false;
            // The RFT service fails with 500 until serviceUp is set.
            using var rig = new CloudRig(r => r.Path == "gnos/api/rft" ? (serviceUp ? 200 : 500, ServiceOk) : null);
            rig.SeedRegistration();
            var manager = await rig.StartAsync();

            // The failing call does not throw: the status is kept to be sent later.
            await manager.RFT.SetRFTStatusAsync("rft-1", global::Cloud.RFTStatus.AcceptedAndAppliedByApp);
            serviceUp = true;
            var restarted = await rig.StartAsync();
            // ProcessActions on the restarted manager sends the kept status.
            await restarted._cloudRFT.ProcessActions();

            var sent = rig.Server.Requests.Where(r => r.Path == "gnos/api/rft").Select(r => JsonConvert.DeserializeObject<RemoteFineTuningDataModel>(r.Body)).ToList();
            Assert.Equal(2, sent.Count);
            Assert.All(sent, s => Assert.Equal(("rft-1", CyveZo.XPlatform.CloudCommonData.RFTStatus.AcceptedAndAppliedByApp), (s.RFTID, s.RFTStatus)));
            Assert.Equal(RightHIID, sent[1].HearingInstruments[0].HIID);
            await restarted._cloudRFT.ProcessActions();
            // A second ProcessActions sends nothing, so a kept status is dropped once the service
            // takes it.
            Assert.Equal(2, rig.Server.Requests.Count(r => r.Path == "gnos/api/rft"));
        }

        [Fact]
        public async Task AnInvalidTokenIsRenewedFromTheLicenceAndTheCallMadeOnceMore()
        {
            var rejected = false;
            // The first ratings call is refused with 400 and the SEC_05 invalid-token message;
            // every later one succeeds.
            using var rig = new CloudRig(r =>
            {
                if (r.Path != "gnos/api/rft/ratings") return null;
                if (rejected) return (200, Json(new RemoteFineTuningRatingsModel()));
                rejected = true;
                return (400, Json(new { Messages = new { SEC_05 = "Invalid token" } }));
            });
            rig.SeedRegistration();
            var manager = await rig.StartAsync();

            Assert.NotNull(await manager.FR.GetFittingRatingAsync());

            // The refusal triggers one new token and one repeat of the call; the licence is not
            // fetched again.
            Assert.Equal(new[] { "gnos/api/license", "gnos/api/device/token", "gnos/api/rft/ratings", "gnos/api/device/token", "gnos/api/rft/ratings" },
                         rig.Server.Requests.Select(r => r.Path));
            var ratings = rig.Server.Requests.Last();
            Assert.Equal(RightHIID, ratings.Cookies["RightHIID"]);
            // The fourth request, the renewed token, uses Basic authorization.
            Assert.Equal("Basic bGljZW5jZQ==", rig.Server.Requests[3].Headers["Authorization"]);
        }

        [Fact]
        public async Task ATokenTheServiceRefusesAtSignInIsAskedForOnce()
        {
            using var rig = new CloudRig(r => null);
            // The other server gives a licence but refuses everything else, the token request
            // included, with the invalid-token message.
            using var other = new TestCloudServer(r => r.Path == "gnos/api/license"
                ? (200, Json(new ClientLicense { License = "other" }))
                : (400, Json(new { Messages = new { SEC_05 = "Invalid token" } })));
            var configuration = rig.Configuration.Configuration;
            configuration.CloudUrl = other.Url;
            rig.Configuration.Configuration = configuration;
            var manager = await rig.StartAsync();

            var call = manager.Rendezvous.GetLiveAssistanceStatusAsync("R", "RB", "L", "LB");

            // The call has to end within ten seconds rather than renew the token again and again.
            Assert.Same(call, await Task.WhenAny(call, Task.Delay(10000)));
            await Assert.ThrowsAsync<CloudException>(() => call);
            // The token is asked for once: a refusal at sign-in is not treated as a token to
            // renew.
            Assert.Single(other.Requests, r => r.Path == "gnos/api/device/token");
        }

        [Fact]
        public async Task TheLatestConsentIsFetchedWithItsPackageRead()
        {
            var consent = new ConsentModel
            {
                ConsentID = "c2",
                Status = ConsentStatus.WaitingForApproval,
                ConsentType = ConsentTypes.VersionUpdate,
                OptionalConsents = "analytics=true",
                ConsentPackage = "<consent><body>terms</body><checkbox required=\"false\" id=\"analytics\" title=\"Analytics\"><content>data</content></checkbox></consent>",
            };
            // Only the consent route is answered and no registration is seeded, so the latest
            // consent is fetched while unregistered.
            using var rig = new CloudRig(r => r.Path == "gnos/api/consent" ? (200, Json(consent)) : null);
            var manager = await rig.StartAsync();

            var info = await manager.Consent.GetLatestConsentAsync();

            // WaitingForApproval reads as consent not given, OptionalConsents analytics=true marks
            // analytics as given, and the body element's text becomes BodyHtml.
            Assert.Equal(("c2", false, true, "terms"), (info.ConsentId, info.IsConsentGiven, info.IsAnalyticsGiven, info.BodyHtml));
            // VersionUpdate gives the origin FromNewVersion.
            Assert.Equal(global::Model.Consent.ConsentOrigin.FromNewVersion, info.Origin);
            var box = Assert.Single(info.Checkboxes);
            // The checkbox takes its id and required flag from its XML attributes and its checked
            // state from OptionalConsents.
            Assert.Equal(("analytics", false, true), (box.Id, box.IsRequired, box.IsChecked));
            // The request names the phone's language, da, by cookie.
            Assert.Equal("da", rig.Server.Requests.Last().Cookies["Language"]);
        }

        [Fact]
        public async Task AConsentTheServiceRefusesFailsItsSubmission()
        {
            using var rig = new CloudRig(r => r.Path == "gnos/api/patient" ? (500, null) : null);
            rig.SeedRegistration();
            var manager = await rig.StartAsync();
            // An iterator with no consent steps and a context with only a consent id are enough
            // for a submission.
            var (iterator, iteratorFake) = Model.Fake<global::Model.IStateIterator>.Create();
            iteratorFake.Returns["ConsentSteps"] = new Dictionary<global::Model.Consent.ConsentCheckboxInfo, global::Model.ConsentStepState>();
            var (context, contextFake) = Model.Fake<global::Model.IConsentContext>.Create();
            contextFake.Returns["ConsentInfo"] = new global::Model.Consent.ConsentInfo { ConsentId = "c1" };
            contextFake.Returns["Iterator"] = iterator;

            await Assert.ThrowsAsync<ServiceException>(() => manager.Consent.SubmitConsent(new global::Model.ConsentResponse(context)));
            // The refused submission is made once and ends in ServiceException.
            Assert.Single(rig.Server.Requests, r => r.Path == "gnos/api/patient");
        }

        [Fact]
        public async Task TheReceiversOfAnInstrumentAreSentAsCurrentAndFitted()
        {
            // format 1; current: AV receiver, serial 0x01020304; fitted: unknown type, serial 7; attached and CRC valid
            var data = new byte[] { 1, 1, 4, 3, 2, 1, 0, 7, 0, 0, 0, 0x03, 0 };
            // The CRC over the first 12 bytes goes into the last byte, so the data parses.
            data[12] = Crc8(data, 12);
            using var rig = new CloudRig(r => r.Path == "tdc/api/transducer" ? (200, ServiceOk) : null);
            rig.SeedRegistration();
            var manager = await rig.StartAsync();

            var parsed = ReceiverDataParser.Parse(data);
            // The parsed receivers are saved against the right instrument's model.
            Assert.True(await manager.Transducer.SaveTransducerDetailsAsync(parsed, manager.CurrentRegistrationInfo.HIRightModel));

            // The body is a JSON string holding JSON, so it is deserialized first and then parsed.
            var sent = JObject.Parse(JsonConvert.DeserializeObject<string>(rig.Server.Requests.Last().Body));
            Assert.Equal(new[] { ("16909060", 1), ("7", 0) },
                         sent["Metadata"]["PayloadAssignments"].Select(a => ((string)a["ReceiverSerialNumber"], (int)a["ReceiverType"])));
            // The second payload's RawData holds the receiver status as JSON.
            var status = JsonConvert.DeserializeObject<ReceiverStatus>((string)sent["PayloadDataCollection"][1]["RawData"]);
            Assert.True(status.IsReceiverAttached && status.IsCRCValid && !status.IsSideChanged);
            // Flipping a byte the CRC covers makes parsing throw CrcVerificationException.
            data[5] ^= 0xFF;
            Assert.Throws<CrcVerificationException>(() => ReceiverDataParser.Parse(data));
        }

        /// <summary>A service that registers the phone, with consent given, and takes its updates.</summary>
        private static (int, string)? Registration(TestCloudServer.Request r) => r.Path switch
        {
            "gnos/api/device/initialize" => (200, Json(new MobileInitializationInfo
            {
                HearingInstruments = new List<HearingInstrumentDataModel>(),
                Consent = new ConsentModel { ConsentID = "c1", Status = ConsentStatus.Approved, ConsentType = ConsentTypes.NewConsent },
            })),
            "gnos/api/device/challenge" => (200, Json(new HiChallengeModel { Challenge = "AQID" })),
            "gnos/api/device/register" => (200, r.Method == "POST" ? Json(new MobileDeviceWithHearingInstruments { DeviceID = "device-7" }) : ServiceOk),
            "gnos/api/device/hi" or "gnos/api/hi/cochlearpairing" => (200, ServiceOk),
            "gnos/api/telekey" => (200, "false"),
            "rdv/api/hi/la/status" => (200, Json(new HIDataModelCollection { HIs = new List<HIDataModel>() })),
            _ => null,
        };

        /// <summary>
        /// Computes CRC-8 over the first count bytes, most significant bit first, with polynomial
        /// 0x07, starting from 0 and with no final XOR. Each byte is XORed in, then each of eight
        /// shifts XORs 0x07 back in when the top bit was set. For the single byte 0x01, seven
        /// shifts move the bit to 0x80 and the eighth gives 0x07. count must not exceed the array's
        /// length.
        /// </summary>
        private static byte Crc8(byte[] data, int count)
        {
            byte crc = 0;
            for (var i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Polls every 50 ms, at most 100 times (about five seconds), and returns either way
        /// without asserting.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
        }
    }
}
