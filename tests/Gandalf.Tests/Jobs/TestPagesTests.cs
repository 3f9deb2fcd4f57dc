/*
 * Drives the demo main screen into the hidden test pages and cloud settings, checking what each
 * opens and how the configuration manager saves and combines settings. The two leak tests gather
 * weak references through the private helpers, then force several collection rounds before
 * asserting which targets are still alive. The last test loads a full configuration and then one
 * naming only the interval, and expects the earlier values to survive the second load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Droid;
using Gandalf.Droid.Areas.About;
using Gandalf.Droid.Areas.TestPage;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Gandalf.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The hidden pages: the test pages behind a long press on the status tab, the cloud settings
    /// behind six quick taps on About's header.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class TestPagesTests
    {
        [Fact]
        public async Task ALongPressOnTheStatusTabOpensTheTestPages()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            // Android views are touched on the main thread, so the long press is sent through the
            // host's synchronous runner.
            phone.Host.RunOnMainSync(() => phone.Host.TopActivity.FindViewById(Resource.Id.connectivityTab).PerformLongClick());

            var pages = await phone.WaitFor(() => ((MainActivity)phone.Host.TopActivity).SupportFragmentManager.Fragments.OfType<TestPageDialogFragment>().FirstOrDefault());
            await phone.Shown("Hearing Instruments");
            // Seven child fragments are expected, one per test page; OpenAndCloseTestPages waits
            // for the same count of view models.
            Assert.Equal(7, pages.ChildFragmentManager.Fragments.Count);
        }

        [Fact]
        public async Task ClosedTestPagesAreLetGo()
        {
            // The sixth page stays, listening for the app to go to the background to start the
            // call armed there.
            using var phone = await MainScreenTests.DemoMainScreen();
            var pages = await OpenAndCloseTestPages(phone);
            // Repeated collect-and-finalize rounds let objects released only by a finalizer in one
            // round be collected in the next.
            for (var i = 0; i < 5; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Only the type names of live targets are listed, so a failure names each view model
            // that stayed; TestPage6ViewModel is excused for the reason given above.
            Assert.Empty(pages.Where(p => p.IsAlive && !(p.Target is TestPage6ViewModel)).Select(p => p.Target.GetType().Name));
        }

        [Fact]
        public async Task TestViewModelsWithoutAPageAreLetGoOnceTheirViewIsDestroyed()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            var viewModels = MadeAndDestroyed(phone, typeof(TestGainViewModel), typeof(TestPageViewModelSimple));
            for (var i = 0; i < 5; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Assert.Empty(viewModels.Where(v => v.IsAlive).Select(v => v.Target.GetType().Name));
        }

        /// <summary>
        /// Each type is created and has ViewDestroy called within one main-thread block, so the
        /// returned weak reference is the only reference the test keeps.
        /// </summary>
        private static WeakReference[] MadeAndDestroyed(Phone phone, params Type[] types) => types.Select(type =>
        {
            MvvmCross.Core.ViewModels.IMvxViewModel viewModel = null;
            phone.Host.RunOnMainSync(() =>
            {
                viewModel = (MvvmCross.Core.ViewModels.IMvxViewModel)Activator.CreateInstance(type);
                viewModel.ViewDestroy();
            });
            return new WeakReference(viewModel);
        }).ToArray();

        private static async Task<WeakReference[]> OpenAndCloseTestPages(Phone phone)
        {
            phone.Host.RunOnMainSync(() => phone.Host.TopActivity.FindViewById(Resource.Id.connectivityTab).PerformLongClick());
            var dialog = await phone.WaitFor(() => ((MainActivity)phone.Host.TopActivity).SupportFragmentManager.Fragments.OfType<TestPageDialogFragment>().FirstOrDefault());
            // The lambda yields null until all seven fragments carry a view model, which the waits
            // here use to mean not yet; weak references keep the test from holding the view models
            // alive.
            var pages = await phone.WaitFor(() => dialog.ChildFragmentManager.Fragments.OfType<MvvmCross.Droid.Support.V4.MvxFragment>().Where(f => f.ViewModel != null).Select(f => new WeakReference(f.ViewModel)).ToArray() is var all && all.Length == 7 ? all : null);
            phone.Host.SendKeyDownUpSync(Android.Views.Keycode.Back);
            // The lambda returns the phone only as a non-null signal once no dialog fragment
            // remains.
            await phone.WaitFor(() => ((MainActivity)phone.Host.TopActivity).SupportFragmentManager.Fragments.OfType<TestPageDialogFragment>().Any() ? null : phone);
            return pages;
        }

        [Fact]
        public async Task TheCloudSettingsSaveTheUploadInterval()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            await phone.Tap("More");
            await phone.Tap("About");
            var header = (HeaderControl)(await phone.Shown("About")).Parent;
            // Six clicks in a row on About's header open the cloud settings activity.
            for (var i = 0; i < 6; i++)
            {
                phone.Host.RunOnMainSync(() => header.PerformClick());
            }

            var settings = await phone.WaitFor(() => phone.Host.TopActivity as CloudSettingsActivity);
            // The interval's edit field is taken as the second child of the label's parent layout.
            var interval = (EditText)((LinearLayout)(await phone.Shown("ADL Interval")).Parent).GetChildAt(1);
            phone.Host.RunOnMainSync(() => interval.Text = "60");
            await phone.Tap("Save");

            var configuration = Mvx.Resolve<global::Model.Configuration.ConfigurationManager>();
            // The saved value is checked by waiting for it rather than asserting at once after
            // tapping Save.
            await phone.WaitFor(() => configuration.Configuration.AdlSendInterval == 60 ? configuration : null);
        }

        [Fact]
        public async Task AConfigurationThatNamesOnlyTheIntervalKeepsTheLogLevelEnvironmentAndDebugMode()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            var configuration = Mvx.Resolve<global::Model.Configuration.ConfigurationManager>();
            configuration.Load("{\"LogLevel\":\"Info\",\"CloudEnvironment\":\"Test\",\"DebugMode\":true}");

            var loaded = configuration.Load("{\"AdlSendInterval\":60}");

            // The 60L literal and the bool? cast give the expected tuple the same element types as
            // the loaded values, so all four are compared in one assertion.
            Assert.Equal((60L, "Info", "Test", (bool?)true), (loaded.AdlSendInterval, loaded.LogLevel, loaded.CloudEnvironment, loaded.DebugMode));
        }
    }
}
