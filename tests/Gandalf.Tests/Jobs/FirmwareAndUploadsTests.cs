using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Personal.RFU;
using Gandalf.Tests.App;
using Microsoft.AppCenter.Analytics;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// One phone registered at the cloud stand-in, with the wearer's consent (product improvement
    /// too) on file and a firmware release published for the left instrument: the release the
    /// app refuses, and the uploads and tracking the started app does on its own.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FirmwareAndUploadsTests : IClassFixture<FirmwareAndUploadsTests.Registered>
    {
        private readonly CloudPhone _phone;

        public FirmwareAndUploadsTests(Registered registered)
        {
            _phone = registered.Phone;
        }

        [Fact]
        public async Task AFirmwareReleaseIsOfferedAndItsUnsignedPackageIsRefused()
        {
            await _phone.Phone.Tap("My hearing");
            await _phone.Phone.Tap("Firmware updates");

            // The app's own certificate check refuses the package it downloads: nothing to retry,
            // and the release is never reported available for update.
            await _phone.Phone.Shown("The update could not be installed.");
            Assert.IsType<RfuLaunchActivity>(_phone.Phone.Host.TopActivity);
            Assert.Empty(_phone.Stored().RfuStatus);
            await _phone.Phone.Tap("Close");
            await _phone.Phone.WaitFor(() => _phone.Phone.Host.TopActivity as MainActivity);
        }

        [Fact]
        public async Task TheFirmwareUpdatesScreenLeftAndResumedStillShowsTheRefusal()
        {
            await _phone.Phone.Tap("My hearing");
            await _phone.Phone.Tap("Firmware updates");

            // The user switches to another app and back while the releases load.
            var launch = await _phone.Phone.WaitFor(() => _phone.Phone.Host.TopActivity as RfuLaunchActivity);
            _phone.Phone.Host.RunOnMainSync(() => { launch.PerformPause(); launch.PerformStop(); launch.PerformRestart(); launch.PerformResume(); });

            Assert.True(launch.ViewModel.IsOnScreen);
            await _phone.Phone.Shown("The update could not be installed.");
            await _phone.Phone.Tap("Close");
            await _phone.Phone.WaitFor(() => _phone.Phone.Host.TopActivity as MainActivity);
        }

        [Fact]
        public async Task TheStartedAppUploadsUsageAndHistoryAndKeepsItsEventsUnsent()
        {
            // The activity log of both instruments in one upload, a history record and the
            // receiver (transducer) for each.
            await PairedPhone.Until(() => _phone.Stored().Uploads.Count(u => u.Kind == "adl" && u.Fittings.Count == 2) == 1
                && _phone.Stored().Uploads.Count(u => u.Kind == "dhr") == 2 && _phone.Stored().Uploads.Count(u => u.Kind == "transducer") == 2);

            // The wearer accepted product improvement: the app's events are kept for App Center.
            var logged = Analytics.UnsentLogs.Count;
            await _phone.Phone.Tap("My hearing");
            Assert.Contains(Analytics.UnsentLogs.Skip(logged), l => l.Key == "Navigation.NavigatedTo" && l.Value["selectedIndex"] == "2");
        }

        public sealed class Registered : IAsyncLifetime
        {
            internal CloudPhone Phone { get; private set; }

            public async Task InitializeAsync()
            {
                Phone = await CloudPhone.Consented((folder, hiids) =>
                {
                    Directory.CreateDirectory(Path.Combine(folder, "rfu"));
                    File.WriteAllText(Path.Combine(folder, "rfu", "rfu-1.json"),
                        "{\"RFUID\": \"rfu-1\", \"FirmwareVersion\": \"1.03.100\", \"HearingInstruments\": [{\"HIID\": \"" + hiids[0] + "\"}], \"ReleaseNotes\": {\"en\": \"Better sound in wind.\"}," +
                        " \"PackageData\": {\"Metadata\": {\"PayloadAssignments\": [{\"ContainerIndex\": 0, \"PayLoadType\": 0}]}, \"PayloadDataCollection\": [{\"ContainerIndex\": 0, \"RawData\": \"{}\"}]}}");
                });
            }

            public Task DisposeAsync()
            {
                Phone?.Dispose();
                return Task.CompletedTask;
            }
        }
    }
}
