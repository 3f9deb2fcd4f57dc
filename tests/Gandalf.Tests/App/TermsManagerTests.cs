using Android.App;
using Gandalf.Managers.TermsManager;
using Persistence.Droid;
using Xunit;

namespace Gandalf.Tests.App
{
    public class TermsManagerTests
    {
        [Fact]
        public void KeepsAcceptedDeclinedAndResetInTheSettings()
        {
            var settings = new PersistenceManager(new Application());
            TermsManager Later() => new TermsManager(settings);

            Assert.False(Later().IsTermsAcceptedOrDeclined());
            new TermsManager(settings).AcceptTerms();
            Assert.True(Later().IsTermsAccepted());

            Later().DeclineTerms();
            Assert.False(Later().IsTermsAccepted());
            Assert.True(Later().IsTermsAcceptedOrDeclined());

            Later().ResetTerms();
            Assert.False(Later().IsTermsAcceptedOrDeclined());
        }
    }
}
