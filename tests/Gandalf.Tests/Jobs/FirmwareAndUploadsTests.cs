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
    /// One phone registered at the cloud stand-in, whose clinic published a firmware release for
    /// the left instrument before the wearer's consent: the release the app refuses, and the
    /// uploads and tracking the started app does on its own.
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
        public async Task TheStartedAppUploadsUsageAndHistoryAndKeepsItsEventsUnsent()
        {
            // The activity log of both instruments in one upload, a history record for each.
            await PairedPhone.Until(() => _phone.Stored().Uploads.Count(u => u.Kind == "adl" && u.Fittings.Count == 2) == 1
                && _phone.Stored().Uploads.Count(u => u.Kind == "dhr") == 2);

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
                Phone = await CloudPhone.Registered(p =>
                {
                    var left = Convert.ToBase64String(p.CloudManager.CurrentRegistrationInfo.HILeftInfo.HIID);
                    Directory.CreateDirectory(Path.Combine(p.Cloud.DataFolder, "rfu"));
                    File.WriteAllText(Path.Combine(p.Cloud.DataFolder, "rfu", "rfu-1.json"),
                        "{\"RFUID\": \"rfu-1\", \"FirmwareVersion\": \"1.03.100\", \"HearingInstruments\": [{\"HIID\": \"" + left + "\"}], \"ReleaseNotes\": {\"en\": \"Better sound in wind.\"}," +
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
