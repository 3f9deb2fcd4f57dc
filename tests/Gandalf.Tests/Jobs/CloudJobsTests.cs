using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The cloud jobs against the cloud service stand-in: the consent that lets the phone and its
    /// instruments register (with the fitting software's ids they hold), and a request for new
    /// settings with the clinic's answer.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class CloudJobsTests
    {
        [Fact]
        public async Task AConsentAcceptedReachesTheCloudMyHearingOffersItsServicesAndAnItemOfItOpensItsText()
        {
            using var phone = await CloudPhone.Registered();

            var patient = phone.Stored().Patients.Values.Single();
            Assert.Equal(ConsentStatus.Approved, patient.Status);
            Assert.Equal("analytics=True", patient.OptionalConsents);
            Assert.True((await phone.CloudManager.Consent.GetPatientConsentStatusAsync()).IsConsentGiven);

            await phone.Phone.Tap("My hearing");
            await phone.Phone.Shown("Request new settings");

            // The consent pages keep the first start's consent manager in statics, so the one
            // test that walks them also opens an item of the consent on file.
            var p = phone.Phone;
            await p.Tap("More");
            await p.Tap("Legal information");
            await p.Tap("Consent");
            await p.Tap("Remote services");

            // The service's consent text for that item.
            await p.WaitFor(() => Droid.Phone.Views(p.Host.TopActivity.Window.DecorView).OfType<Gandalf.Droid.Areas.Personal.ROS.CellViews.HtmlMessageControl>()
                .FirstOrDefault(h => h.Data?.Contains("Let my hearing care professional answer my requests") == true));
        }

        [Fact]
        public async Task TheRegistrationSendsTheFittingSoftwaresIdsTheInstrumentsHold()
        {
            using var phone = await CloudPhone.Consented();

            var left = phone.Paired.Pair.Left;
            var kept = phone.Stored().FittedBy[CloudPhone.HIID(left)];
            Assert.Equal((left.FittedBy.HcpUser.ToString(), left.FittedBy.Store.ToString(), left.FittedBy.Patient.ToString()), (kept.HcpUserId, kept.StoreId, kept.FswPatientGuid));
        }

        [Fact]
        public async Task ARequestForNewSettingsReachesTheCloudAndItsAnswerShows()
        {
            using var phone = await CloudPhone.Consented();
            var p = phone.Phone;

            await p.Tap("My hearing");
            await p.Tap("Request new settings");
            await p.Tap("Start");
            await p.Shown("Before we begin");
            await p.Tap("Next");
            await p.Tap("Too loud");
            await p.Tap("Next");
            await p.Tap("All the time");
            await p.Tap("Next");
            await p.Tap("Annoying");
            await p.Tap("Both");
            await p.Tap("Restaurant");
            await p.Tap("Next");
            await p.Tap("Send to your hearing care professional");

            var rsr = await p.WaitFor(() => phone.Stored().Rsrs.GetValueOrDefault("rsr-1")?.Model);
            Assert.Equal("Too loud", rsr.Description);
            await p.Shown(rsr.AutoReplyMsg);

            // The clinic answers; the request shows closed with the answer.
            Directory.CreateDirectory(Path.Combine(phone.Cloud.DataFolder, "rsr"));
            File.WriteAllText(Path.Combine(phone.Cloud.DataFolder, "rsr", "rsr-1.json"), "{\"RSRID\": \"rsr-1\", \"DispenserMsg\": \"Softer settings are on their way.\"}");
            await p.Tap("You can close the app when the installation is done.");
            await p.Tap("Settings and requests");
            phone.Paired.Touch(await p.WaitFor(() => p.Host.TopActivity.FindViewById(Gandalf.Droid.Resource.Id.titleSegmentedControl) is { Width: > 0 } requests ? requests : null), 0.75f);
            await p.Shown("Closed");
            await p.Tap("Read");
            await p.Shown("Softer settings are on their way.");
        }
    }
}
