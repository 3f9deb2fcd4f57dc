/*
 * Checks the cloud's remote services from the app. CloudPhone.Consented starts a consented phone,
 * and its callback can first write JSON into the cloud's data folder, such as a fine tuning for
 * the first instrument id it hands in. The tests follow that fine tuning to its failed install,
 * wait for the instruments' activity log to be uploaded before a rating can be given, and feed
 * fine tuning pushes and notification intents to the messaging service and the main screen. Tests
 * that use AppRig off the device check view models alone. The last test checks that a disposed
 * connection progress view model can be collected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Gandalf.Classes;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Personal.RFT.Fragments;
using Gandalf.ROS.Common;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The remote services of the cloud: a fine tuning the clinic publishes, and the pushes that
    /// tell of one.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RemoteServicesTests
    {
        [Fact]
        public async Task APublishedFineTuningIsListedAndItsUnsignedPackageIsRefused()
        {
            // The wearer has consented, and the clinic publishes a fine tuning for the instruments.
            using var cloud = await CloudPhone.Consented((folder, hiids) =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "rft"));
                // The description written here is the text the list is expected to show after
                // Settings and requests is tapped.
                File.WriteAllText(Path.Combine(folder, "rft", "rft-1.json"), "{\"RFTID\": \"rft-1\", \"Description\": \"Softer in noisy places\", \"HearingInstruments\": [{\"HIID\": \"" + hiids[0] + "\"}]," +
                    "\"PackageData\": {\"Metadata\": {\"PayloadAssignments\": [{\"ContainerIndex\": 0, \"PayLoadType\": 3}]}, \"PayloadDataCollection\": [{\"ContainerIndex\": 0, \"RawData\": \"\\\"AQID\\\"\", \"RFTInitialAuthenticationPackage\": \"AAAA\", \"RFTFinalAuthenticationPackage\": \"AAAA\"}]}}");
            });
            var phone = cloud.Phone;
            await phone.Tap("My hearing");
            await phone.Shown("Request new settings");
            await phone.Tap("Settings and requests");
            await phone.Shown("Softer in noisy places");
            // Install opens the fine tuning's details, which fetch its package.
            await phone.Tap("Install");

            // The details fetch the package, whose signature no key verifies: the fine tuning
            // fails, and its details offer nothing to install.
            await phone.WaitFor(() => ROSCacheHelper.RftCache.GetByRftId("rft-1").RFTStatus == global::Cloud.RFTStatus.Failed ? phone : null);
            // The as cast with ?. keeps WaitFor polling while the activity on top has no fragment
            // manager.
            var details = await phone.WaitFor(() => (phone.Host.TopActivity as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.Fragments.OfType<RFTDetailsFragment>().FirstOrDefault());
            // Waiting for idle lets the details finish laying out, so the absence checked next is
            // not merely the absence of a view not yet drawn.
            phone.Host.WaitForIdleSync();
            Assert.DoesNotContain(Phone.Views(phone.Host.TopActivity.Window.DecorView).OfType<Android.Widget.TextView>(), t => t.Text == new StringsIds("ROSRftDetailsContinueButton").Text);
        }

        [Fact]
        public async Task TheWearerRatesTheFittingOnceTheInstrumentsActivityHasComeIn()
        {
            // The fitting awaits the wearer's activity until the instruments' activity log has
            // reached the cloud (sent when due, as the phone's network changes); a running app
            // fetches the rating at its registration only, so the next start asks for it.
            using var cloud = await CloudPhone.Consented();
            // Each broadcast announces a network change, which is what sends a due activity log.
            var networkChanged = new Intent(Android.Net.ConnectivityManager.ConnectivityAction);
            // At most 20 broadcasts, one second apart; the loop stops as soon as the cloud has
            // stored an upload of kind "adl".
            for (var i = 0; i < 20 && !cloud.Stored().Uploads.Any(u => u.Kind == "adl"); i++)
            {
                cloud.Phone.Host.RunOnMainSync(() => cloud.Phone.Application.SendBroadcast(networkChanged));
                await Task.Delay(1000);
            }

            // The running app shows no rating entry yet, because it fetches the rating only when
            // it registers.
            Assert.DoesNotContain(Phone.Views(cloud.Phone.Host.TopActivity.Window.DecorView).OfType<Android.Widget.TextView>(), t => t.Text == new StringsIds("FPRHeader").Text);
            await cloud.Reinstalled();
            // Read after Reinstalled, so the steps below act on the phone that call leaves.
            var phone = cloud.Phone;
            await phone.Tap("My hearing");
            await phone.Tap(new StringsIds("FPRHeader").Text);
            await phone.Tap(new StringsIds("FPRSatisfactionAnswerGood").Text);

            // The first fitting is not compared with another: the rating is sent and kept.
            await phone.Shown(new StringsIds("FPRSuccessfullySentBody").Text);
            // Single also fails if the cloud kept no rating or more than one.
            var rating = cloud.Stored().Ratings.Values.Single();
            Assert.Equal((global::CyveZo.XPlatform.CloudCommonData.Models.RFTRatingsStatus.Rated, global::CyveZo.XPlatform.CloudCommonData.RFTRatingsValue.Good), (rating.Status, rating.Value));
        }

        [Fact]
        public async Task AFineTuningPushCountsUpItsBadgeAndItsTappedNotificationOpensTheUpdates()
        {
            // A fresh phone with no instruments; the consent popup shows that the app has started.
            using var phone = new Phone();
            await phone.Shown(new StringsIds("ConsentPopupToolbarItemAgree").Text);
            var badges = Mvx.GetSingleton<IBadgeManager>();

            // The gn-type extra selects the fine tuning branch of the messaging service.
            var push = new Intent(Firebase.Messaging.FirebaseMessagingService.MessagingEvent).PutExtra("gn-type", "RFT").PutExtra("message", "New settings");
            phone.Host.RunOnMainSync(() =>
            {
                // The service is created, then started with the push, on the main thread.
                var service = new Gandalf.Droid.Platform.Notifications.NotificationFirebaseListenerService();
                service.OnCreate();
                service.OnStartCommand(push, 0, 1);
            });
            // The push adds one to the fine tuning count.
            await phone.WaitFor(() => badges.GetTotal(BadgeManager.RftPushCountKey) == 1 ? badges : null);

            // The notification's tap starts the main screen with the message's type.
            phone.Host.RunOnMainSync(() => phone.Application.StartActivity(new Intent(phone.Application, typeof(MainActivity))
                .AddFlags(ActivityFlags.NewTask).PutExtra("gn-type", "RFT").PutExtra("message", "New settings")));
            await phone.WaitFor(() => (phone.Host.TopActivity as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.Fragments.OfType<UpdatesAndRequestsFragment>().FirstOrDefault());
            // Opening the updates from the notification leaves the count at 1 and adds nothing of
            // its own.
            Assert.Equal(1, badges.GetTotal(BadgeManager.RftPushCountKey));
        }

        [Fact]
        public async Task AFineTuningNotificationTappedWhileTheMainScreenRunsOpensTheUpdates()
        {
            // ClearTop with an already running main screen is what sends the tap in as a new
            // intent.
            using var paired = await PairedPhone.AtMainScreen();
            var phone = paired.Phone;

            // The notification's tap reaches the running main screen as a new intent.
            phone.Host.RunOnMainSync(() => phone.Application.StartActivity(new Intent(phone.Application, typeof(MainActivity))
                .AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop).PutExtra("gn-type", "RFT").PutExtra("message", "New settings")));
            await phone.WaitFor(() => (phone.Host.TopActivity as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.Fragments.OfType<UpdatesAndRequestsFragment>().FirstOrDefault());
        }

        [Fact]
        public void ARequestWithoutDataBecomesACardWithoutLabels()
        {
            // AppRig with onDevice false sets up the app's services without a device, so view
            // models can be built alone.
            new AppRig(onDevice: false);
            // A request view model with no data set gives a card whose title stays null.
            var card = new Gandalf.ROS.UpdatesAndRequests.UpdateAndRequestPageElementViewModel(new Gandalf.ROS.RsrViewModel());
            Assert.Null(card.Title);
        }

        [Fact]
        public void ARequestFlowListedAsARequestOpensItsSummary()
        {
            new AppRig(onDevice: false);
            // A flow titled with the requests caption is converted to an entry; ?. turns a missing
            // action view model into a null, so the assertion fails instead of throwing.
            var entry = new RsrFlow { Title = new StringsIds("RemoteOptimizationRFXCaptionRequests") }.ToRsrViewModel();
            Assert.NotNull(entry.ActionViewModel?.Click);
        }

        [Fact]
        public async Task TheInstrumentsLetADisposedConnectionProgressGo()
        {
            using var paired = await PairedPhone.AtMainScreen();
            System.WeakReference element = null;
            // Created and disposed in a separate method on the main thread, so no local in this
            // test keeps a strong reference.
            paired.Phone.Host.RunOnMainSync(() => element = DisposedConnectionProgress());
            // Up to five rounds, stopping early once the view model has been collected.
            for (var i = 0; i < 5 && element.IsAlive; i++)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }

            Assert.False(element.IsAlive);
        }

        private static System.WeakReference DisposedConnectionProgress()
        {
            // The view model is built with true and disposed at once; only a weak reference leaves
            // this method.
            var element = new Gandalf.ViewModels.Common.Pages.ConnectionProgressViewModel(true);
            element.Dispose();
            return new System.WeakReference(element);
        }
    }
}
