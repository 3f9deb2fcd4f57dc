/*
 * Each test stands up the app through AppRig, which records the screens it shows, and starts a
 * pass with the startup manager's Start without awaiting it. The test then waits for each screen
 * with WaitFor and closes the terms screen so the pass can go on. Within bounds every pass. The
 * order of a test's steps follows the order of the rules: the main screen is awaited only after
 * the terms screen has been closed.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Extensions;
using Gandalf.Managers;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.App
{
    /// <summary>
    /// The app's startup manager with its own rules, as App.Initialize registers them; a fresh
    /// install, so the terms are not accepted and each pass shows them.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartupManagerTests
    {
        [Fact]
        public async Task RunsItsRulesInListOrder()
        {
            var app = new AppRig(onDevice: true);

            // Start returns the running pass, so the test can act on its screens before awaiting
            // it.
            var pass = Mvx.Resolve<IStartupManager>().Start();
            await app.Screens.WaitFor("TermsViewModel");
            app.Screens.Close("TermsViewModel");
            await app.Screens.WaitFor("MainViewModel");
            await Within(pass);

            Assert.Equal(new[] { "TermsViewModel", "MainViewModel" }, app.Screens.Shown);
        }

        [Fact]
        public async Task SkipsRulesHiddenInDemoMode()
        {
            var app = new AppRig(onDevice: false);
            // With this setting already marked as shown, the main screen is the only screen left
            // for a demo-mode pass.
            app.Settings.SetShownPricePointDifferentiation();

            var pass = Mvx.Resolve<IStartupManager>().Start();
            await app.Screens.WaitFor("MainViewModel");
            await Within(pass);

            Assert.Equal(new[] { "MainViewModel" }, app.Screens.Shown);
        }

        [Fact]
        public async Task SkipsExecuteOnceRulesAlreadyRun()
        {
            var app = new AppRig(onDevice: true);
            var startup = Mvx.Resolve<IStartupManager>();

            // Both passes share one manager: the terms screen shows in each pass, but the
            // execute-once permission request runs in the first pass only.
            for (var pass = 1; pass <= 2; pass++)
            {
                var run = startup.Start();
                // The count makes WaitFor wait for that screen's nth showing, here once per pass.
                await app.Screens.WaitFor("TermsViewModel", pass);
                app.Screens.Close("TermsViewModel");
                await Within(run);
            }

            Assert.Equal(1, app.NotificationPermissions.Requests);
        }

        [Fact]
        public async Task AStartWhileRunningGivesOneRerun()
        {
            var app = new AppRig(onDevice: true);
            var startup = Mvx.Resolve<IStartupManager>();

            var first = startup.Start();
            await app.Screens.WaitFor("TermsViewModel");
            // Starts made while the first pass waits on the terms screen end on their own within
            // the timeout. The two of them add only one rerun, so the terms screen shows twice in
            // all.
            await Within(startup.Start());
            await Within(startup.Start());
            app.Screens.Close("TermsViewModel");
            await app.Screens.WaitFor("TermsViewModel", 2);
            app.Screens.Close("TermsViewModel");
            // The test polls up to 100 times 50 ms, five seconds in all, for the rerun to end. It
            // then waits 500 ms more, so a second rerun would have had time to show a third terms
            // screen.
            for (var i = 0; i < 100 && startup.IsRunning; i++)
            {
                await Task.Delay(50);
            }
            await Task.Delay(500);

            Assert.False(startup.IsRunning);
            Assert.Equal(2, app.Screens.Count("TermsViewModel"));
        }

        /// <summary>
        /// WhenAny returns whichever task ends first, so Assert.Same fails if the ten-second delay
        /// wins. Awaiting the task afterwards rethrows any exception from the pass.
        /// </summary>
        private static async Task Within(Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
            await task;
        }
    }
}
