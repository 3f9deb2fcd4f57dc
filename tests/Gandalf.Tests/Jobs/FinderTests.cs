using System.Linq;
using System.Threading.Tasks;
using Gandalf.Droid.Areas.Personal.Finder;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The finder, opened from the My hearing tab with the pair connected.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FinderTests
    {
        [Fact]
        public async Task TheFinderShowsTheSignalOfEachConnectedInstrument()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var phone = paired.Phone;
            await phone.Tap("No, thanks");
            await phone.Tap("My hearing");
            await phone.Tap("Find my hearing aids");
            var finder = await phone.WaitFor(() => phone.Host.TopActivity as FinderActivity);
            await phone.Tap("OK");

            // The instruments' signal, read over the Bluetooth link, fills both bars.
            await phone.WaitFor(() => Phone.Views(finder.Window.DecorView).OfType<FinderProgress>().Count(p => p.ProgressBarValue > 0) == 2 ? finder : null);
        }
    }
}
