/*
 * Each test drives a Phone harness by tapping visible labels through the first-start dialogs to
 * the main screen in demo mode, then checks the More tab. The About page is checked to return to
 * More on Back, two items to be absent, and diagnostics sharing to appear depending on settings
 * written before the app starts. DemoMainScreen is also used by the notification tests to reach
 * the same starting point.
 */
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
    /// mode notice confirmed, the app tour declined.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MainScreenTests
    {
        /// <summary>
        /// A fresh start on the main screen in demo mode.
        /// </summary>
        internal static async Task<Phone> DemoMainScreen()
        {
            // The three taps must come in this order, since each one answers the dialog that the
            // previous step brings up.
            var phone = new Phone();
            await phone.Tap("Decline");
            await phone.Tap("OK");
            await phone.Tap("No, thanks");
            // The selector yields null until MainActivity is on top with no dialog left open, so
            // the returned phone is ready for taps on the main screen itself.
            await phone.WaitFor(() => phone.Host.TopActivity is MainActivity && !phone.Host.Dialogs.Any() ? phone.Host.TopActivity : null);
            return phone;
        }

        [Fact]
        public async Task DecliningTheTermsOpensTheMainScreenWhoseMoreTabOpensAboutAndBack()
        {
            using var phone = await DemoMainScreen();
            await phone.Tap("More");
            await phone.Tap("About");
            // The activity is taken before Back is sent so that the Assert.Same below can prove
            // Back popped the About fragment instead of leaving the activity.
            var main = (MainActivity)phone.Host.TopActivity;
            await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<Gandalf.Droid.Areas.More.AboutFragment>().FirstOrDefault());

            // Back should take the fragment back stack from About to More inside the same
            // MainActivity.
            phone.Host.SendKeyDownUpSync(Android.Views.Keycode.Back);

            await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<Gandalf.Droid.Areas.More.MoreFragment>().FirstOrDefault());
            Assert.Same(main, phone.Host.TopActivity);
            await phone.Shown("Legal information");

            // Watch settings are the iPhone app's, and the voice assistant is off on Android.
            phone.Host.RunOnMainSync(() => Assert.DoesNotContain(Phone.Views(main.Window.DecorView).OfType<Android.Widget.TextView>(),
                t => t.Text == Resources.Strings.MoreWatchText || t.Text == Resources.Strings.MoreApplicationSiriText));
        }

        [Fact]
        public async Task WithLoggingToFileMoreSharesTheAppsDiagnostics()
        {
            // A phone where logging to file was switched on (the internal settings keep it).
            using var phone = new Phone(app =>
            {
                // The callback runs before the app starts, so the app reads these values on its
                // first launch.
                var settings = new global::Persistence.Droid.PersistenceManager(app);
                settings.SetUserSetting("settings.loggingToFile", true);
                settings.SetUserSetting("settings.loggingLevel", "Info");
            });
            // This is the same entry sequence as DemoMainScreen, but without its final wait,
            // because the next tap goes straight to More.
            await phone.Tap("Decline");
            await phone.Tap("OK");
            await phone.Tap("No, thanks");
            await phone.Tap("More");
            await phone.Tap("Share App Diagnostics");

            // The test expects the app to write its shared diagnostics to this file in the cache
            // directory.
            var zip = System.IO.Path.Combine(phone.Application.CacheDir.AbsolutePath, "zips", "logs.zip");
            await phone.WaitFor(() => System.IO.File.Exists(zip) ? zip : null);
            using var logs = System.IO.Compression.ZipFile.OpenRead(zip);
            // A zip with at least one entry shows that log files were collected.
            Assert.NotEmpty(logs.Entries);
        }

        [Fact]
        public async Task AStoredConfigurationThatLogsToFileOffersTheAppsDiagnostics()
        {
            // Only the stored configuration turns on logging to file here, and no loggingToFile
            // user setting is written, so the button showing proves the configuration alone offers
            // it.
            using var phone = new Phone(app => new global::Persistence.Droid.PersistenceManager(app).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                "{\"CloudUrl\":\"http://127.0.0.1:9/\",\"SubscriptionKey\":\"local\",\"AdlSendInterval\":1440,\"PersistentConfiguration\":true,\"LogToFile\":true,\"LogLevel\":\"Info\"}"));
            await phone.Tap("Decline");
            await phone.Tap("OK");
            await phone.Tap("No, thanks");
            await phone.Tap("More");

            await phone.Shown("Share App Diagnostics");
        }
    }
}
