/*
 * The wrappers are checked through the SDK's static state: AppSecret, IsNetworkRequestsAllowed,
 * Analytics.UnsentLogs and Crashes.UnsentErrors. In each test the crash reporter is made first,
 * then the tracker, whose Initialize starts App Center with the key. That state lives for the
 * whole process, so a test's results can stay visible to the other test, and each test ends with
 * its service enabled again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Diagnostics.AppCenter.Crashes;
using CyveZo.App.Diagnostics.AppCenter.Tracking;
using CyveZo.App.Tracking;
using Microsoft.AppCenter.Analytics;
using Xunit;
using AppCenterService = Microsoft.AppCenter.AppCenter;
using CrashesService = Microsoft.AppCenter.Crashes.Crashes;

namespace Gandalf.Tests.AppCenter
{
    /// <summary>
    /// App Center is started once per process, so both tests build the reporter and the tracker
    /// before the one Initialize, as the app does.
    /// </summary>
    public class AppCenterDiagnosticsTests
    {
        private const string Key = "app-secret";

        [Fact]
        public async Task TrackerStartsWithTheKeyAndPassesEventsAndEnabledState()
        {
            // The reporter is not kept; it only has to exist before the tracker's Initialize.
            new AppCenterCrashReporter(Key);
            var tracker = new AppCenterTracker(Key);
            tracker.Initialize();

            Assert.Equal(Key, AppCenterService.AppSecret);
            await tracker.SetEnabledAsync(NativeTrackerEnabled.Enabled);
            tracker.Event(new EventType("Opened"), "screen", "home");
            // Last takes the newest "Opened" log, because the unsent logs can already hold earlier
            // ones.
            var logged = Analytics.UnsentLogs.Last(l => l.Key == "Opened");
            Assert.Equal("home", logged.Value["screen"]);

            // Offline only keeps analytics on but stops network requests.
            await tracker.SetEnabledAsync(NativeTrackerEnabled.OfflineOnly);
            // OfflineOnly turns network requests off, while IsEnabledAsync still reports the
            // OfflineOnly state.
            Assert.False(AppCenterService.IsNetworkRequestsAllowed);
            Assert.Equal(NativeTrackerEnabled.OfflineOnly, await tracker.IsEnabledAsync());

            await tracker.SetEnabledAsync(NativeTrackerEnabled.Disabled);
            Assert.Equal(NativeTrackerEnabled.Disabled, await tracker.IsEnabledAsync());
            tracker.Event(new EventType("WhileDisabled"));
            // While disabled, an event is dropped rather than held for later.
            Assert.DoesNotContain(Analytics.UnsentLogs, l => l.Key == "WhileDisabled");

            // Enabling again restores network requests, so the state the other test sees is back
            // to enabled.
            await tracker.SetEnabledAsync(NativeTrackerEnabled.Enabled);
            Assert.True(AppCenterService.IsNetworkRequestsAllowed);
            Assert.Equal(NativeTrackerEnabled.Enabled, await tracker.IsEnabledAsync());
        }

        [Fact]
        public async Task CrashReporterIsStartedByTheTrackerAndPassesErrorsAndEnabledState()
        {
            var reporter = new AppCenterCrashReporter(Key);
            new AppCenterTracker(Key).Initialize();

            await reporter.SetEnabledAsync(true);
            var handled = new InvalidOperationException("handled");
            reporter.Report(handled);
            Assert.Contains(handled, CrashesService.UnsentErrors);

            await reporter.SetEnabledAsync(false);
            Assert.False(await reporter.IsEnabledAsync());
            var ignored = new InvalidOperationException("ignored");
            reporter.Report(ignored);
            Assert.DoesNotContain(ignored, CrashesService.UnsentErrors);
            // Enabled again because the crashes service is shared with the other test in this
            // process.
            await reporter.SetEnabledAsync(true);
        }
    }
}
