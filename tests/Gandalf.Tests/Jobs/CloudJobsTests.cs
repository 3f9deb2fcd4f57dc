using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The cloud jobs against the cloud service stand-in: the consent that lets the phone and its
    /// instruments register, and a request for new settings with the clinic's answer.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class CloudJobsTests
    {
        [Fact]
        public async Task AConsentAcceptedReachesTheCloudAndMyHearingOffersItsServices()
        {
            using var phone = await CloudPhone.Registered();

            var patient = phone.Stored().Patients.Values.Single();
            Assert.Equal(ConsentStatus.Approved, patient.Status);
            Assert.Equal("analytics=True", patient.OptionalConsents);
            Assert.True((await phone.CloudManager.Consent.GetPatientConsentStatusAsync()).IsConsentGiven);

            await phone.Phone.Tap("My hearing");
            await phone.Phone.Shown("Request new settings");
        }
    }
}
