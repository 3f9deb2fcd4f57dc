using System.Threading.Tasks;
using Common;
using Gandalf.Consent;
using Model.Consent;
using Xunit;

namespace Gandalf.Tests.App
{
    [Collection(AppCollection.Name)]
    public class ConsentManagerTests
    {
        [Fact]
        public async Task PicksTheHandlerForMissingOrExpiredConsent()
        {
            new AppRig(onDevice: true);
            var consent = await Singleton.Get<IConsentManager>();

            var missing = consent.GetConsentHandlerForstate(ConsentState.MissingConsent);
            Assert.IsType<ConsentHandlerForMissingConsent>(missing);
            // NoConsent gets the very same handler instance as MissingConsent, not just a handler
            // of the same type.
            Assert.Same(missing, consent.GetConsentHandlerForstate(ConsentState.NoConsent));
            Assert.IsType<ConsentHandlerForExpired>(consent.GetConsentHandlerForstate(ConsentState.Expired));
            // Unknown has no handler, so callers get null and must handle it.
            Assert.Null(consent.GetConsentHandlerForstate(ConsentState.Unknown));
        }
    }
}
