using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Home.Notification;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The home screen's notice (new settings installed, or the previous ones restored) and its
    /// dismissal.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class NotificationsTests
    {
        [Fact]
        public async Task TheHomeNoticeShowsUntilItsButtonIsTapped()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            var notice = Mvx.GetSingleton<HomeNotificationData>();

            // As an installed fine tuning leaves it for the home screen.
            phone.Host.RunOnMainSync(() => notice.ShowNotification = true);
            var view = await phone.WaitFor(() => Phone.Views(phone.Host.TopActivity.Window.DecorView).OfType<NotificationView>()
                .FirstOrDefault(v => v.Visibility == ViewStates.Visible));
            var ok = await phone.WaitFor(() => Phone.Views(view).OfType<TextView>().FirstOrDefault(t => t.Text == Resources.Strings.ROSNewRSRNotificationProgramAddedButtonOk));
            phone.Touch(ok);

            await phone.WaitFor(() => view.Visibility == ViewStates.Gone ? view : null);
            Assert.False(notice.ShowNotification);
        }

        [Fact]
        public async Task TheNoticeOfRestoredSettingsSaysSo()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            var notice = Mvx.GetSingleton<HomeNotificationData>();

            // As a rolled back fine tuning leaves it for the home screen.
            phone.Host.RunOnMainSync(() =>
            {
                notice.NotificationType = HomeNotificationType.Rollback;
                notice.ShowNotification = true;
            });
            await phone.Shown("Previous settings restored");
            await phone.Shown("Your hearing aids have their previous settings again.");
        }
    }
}
