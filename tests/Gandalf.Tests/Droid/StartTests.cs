/*
 * Starts the app on a fresh Phone, waits for the terms screen's agree button, clicks it, and
 * checks that the entry flow shows a title with the splash and terms activities gone.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Areas.Terms;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The app's own start on the Android stand-in (<see cref="Phone"/>), with the screens built
    /// from the app's views and layouts.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        [Fact]
        public async Task AFreshStartShowsTheTermsAndAcceptingThemOpensTheEntryFlow()
        {
            using var phone = new Phone();
            var host = phone.Host;
            var agree = new StringsIds("ConsentPopupToolbarItemAgree").Text;
            // The button counts only once the terms activity is on top and an enabled
            // ButtonControl holds a text view with the agree string, since WaitFor keeps polling
            // on the main thread until then.
            var accept = await phone.WaitFor(() => host.TopActivity is TermsActivity terms
                ? Phone.Views(terms.Window.DecorView).OfType<ButtonControl>().FirstOrDefault(b => b.Enabled && Phone.Views(b).OfType<TextView>().Any(t => t.Text == agree))
                : null);
            Assert.Contains(Phone.Views(host.TopActivity.Window.DecorView), v => v is HtmlMessageControl);

            host.RunOnMainSync(() => accept.PerformClick());

            // A finishing entry-flow activity is skipped so one already closing cannot pass.
            var title = await phone.WaitFor(() => host.TopActivity is EntryFlowFragmentActivity entry && !entry.IsFinishing
                ? entry.FindViewById(Resource.Id.content_layout)?.FindViewById<TextView>(Resource.Id.titleLabel)
                : null);
            Assert.False(string.IsNullOrEmpty(title.Text));
            Assert.DoesNotContain(host.Activities, a => a is TermsActivity || a is SplashScreen);
        }
    }
}
