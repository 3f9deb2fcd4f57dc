using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The streaming guide under My hearing, for instruments that stream over Android's hearing
    /// aid profile (ASHA) and are not yet paired in it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StreamingGuideTests
    {
        [Fact]
        public async Task TheStreamingGuideTellsHowToPairTheInstrumentsForStreaming()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var phone = paired.Phone;
            await phone.Tap(Resources.Strings.ConsentPopupButtonNoThanks);
            await phone.Tap("My hearing");
            await phone.Tap(Resources.Strings.MyCyvezoLearningMenuTitleDirectStreaming);

            var main = (MainActivity)phone.Host.TopActivity;
            var guide = await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<AshaGuideFailureCaseFragment>().FirstOrDefault()?.View);
            phone.Host.RunOnMainSync(() => Assert.All(new[] { Resource.Id.paragraph, Resource.Id.failurePoint_detail, Resource.Id.failurePoint2_detail },
                id => Assert.False(string.IsNullOrEmpty(guide.FindViewById<TextView>(id).Text))));
        }
    }
}
