/*
 * Runs Android platform services against the real Application.Context, in the shared app
 * collection. The tests cover the network type, clearing the remote optimization notification,
 * pruning old log files, and the location and removal of the favorites database. Files and
 * notifications are created directly on the device state before the service under test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Android.App;
using Android.Support.V4.App;
using Gandalf.Droid;
using Gandalf.Droid.Platform;
using Gandalf.Droid.Platform.Cloud;
using Gandalf.Droid.Platform.DataAccess;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The Android services the app's managers run on: the network, the remote notifications,
    /// the log folder and the favorites database.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DroidPlatformTests
    {
        [Fact]
        public void ANetworkThatIsNeitherWifiNorMobileHasNoNamedType()
        {
            // The expected value is derived from the host's first non-loopback interface that is
            // up: "Wifi" if it is wireless, "Unknown" otherwise.
            var up = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            var type = new DroidNetworkMonitor(Application.Context).GetNetworkType();

            Assert.Equal(up?.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? "Wifi" : "Unknown", type);
        }

        [Fact]
        public void ClearingThePendingRemoteNotificationsTakesTheirNotificationAway()
        {
            var notifications = NotificationManager.FromContext(Application.Context);
            // Two notifications are posted, one under the ros notification id and one under a
            // neighbouring id. Only the first may be cleared.
            notifications.Notify(Resource.Id.ros_notification, new NotificationCompat.Builder(Application.Context, "ros").Build());
            notifications.Notify(Resource.Id.ros_notification + 1, new NotificationCompat.Builder(Application.Context, "other").Build());

            new DroidRosNotificationChecker().ClearPendingRosNotifications();

            var active = NotificationManager.FromContext(Application.Context).ActiveNotifications;
            Assert.False(active.ContainsKey(Resource.Id.ros_notification));
            Assert.True(active.ContainsKey(Resource.Id.ros_notification + 1));
        }

        [Fact]
        public void TheLogFolderDropsLogsOlderThanAWeek()
        {
            var folder = Path.Combine(Application.Context.FilesDir.AbsolutePath, "logs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "old.log"), "old");
            // The creation time is set after the write. Eight days and six days old sit on either
            // side of the one-week limit.
            File.SetCreationTime(Path.Combine(folder, "old.log"), DateTime.Now.AddDays(-8));
            File.WriteAllText(Path.Combine(folder, "new.log"), "new");
            File.SetCreationTime(Path.Combine(folder, "new.log"), DateTime.Now.AddDays(-6));
            // Init runs after the files exist, so the logging manager it creates finds both files.
            PlatformSingletons.Init();

            var files = PlatformSingletons.LoggingManager.GetLogFiles().ToList();

            Assert.Contains("new.log", files);
            Assert.DoesNotContain("old.log", files);
        }

        [Fact]
        public void TheFavoritesDatabaseLivesInThePersonalFolderUntilRemoved()
        {
            var paths = new DataAccessPaths();
            var path = paths.PathToFavoritesDb();
            // The database path is the personal folder combined with the configured file name.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.CommonConfig.FavoriteDbName), path);
            File.WriteAllText(path, string.Empty);
            Assert.True(paths.ExistsFavoritesDb());

            paths.RemoveFavoritesDb();

            Assert.False(File.Exists(path));
            // A second removal, with no file left, must not throw.
            paths.RemoveFavoritesDb();
        }
    }
}
