using System.Linq;
using System.Threading.Tasks;
using Gandalf.Droid;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The main screen as a first start reaches it in demo mode: the terms declined, the demo
    /// mode notice confirmed.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MainScreenTests
    {
        /// <summary>
        /// A fresh start on the main screen in demo mode.
        /// </summary>
        internal static async Task<Phone> DemoMainScreen()
        {
            var phone = new Phone();
            await phone.Tap("Decline");
            await phone.Tap("OK");
            await phone.Tap("No, thanks");
            await phone.WaitFor(() => phone.Host.TopActivity is MainActivity && !phone.Host.Dialogs.Any() ? phone.Host.TopActivity : null);
            return phone;
        }

        [Fact]
        public async Task DecliningTheTermsOpensTheMainScreenWhoseMoreTabOpensAboutAndBack()
        {
            using var phone = await DemoMainScreen();
            await phone.Tap("More");
            await phone.Tap("About");
            var main = (MainActivity)phone.Host.TopActivity;
            await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<Gandalf.Droid.Areas.More.AboutFragment>().FirstOrDefault());

            phone.Host.SendKeyDownUpSync(Android.Views.Keycode.Back);

            await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<Gandalf.Droid.Areas.More.MoreFragment>().FirstOrDefault());
            Assert.Same(main, phone.Host.TopActivity);
            await phone.Shown("Legal information");
        }
    }
}
