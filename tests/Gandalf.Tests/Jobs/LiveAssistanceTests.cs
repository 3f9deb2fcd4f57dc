using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Personal.LiveSupport;
using Gandalf.Droid.Platform.Notifications;
using Gandalf.Droid.Platform.VoIP;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// Live assistance with the instruments: a call of a session the clinic offers (the cloud
    /// service's stand-in, the clinician at its far end) reaches the phone as a push.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class LiveAssistanceTests
    {
        [Fact]
        public async Task AnAnsweredCallShowsTheClinicianCarriesChatAndEndsAtHangUpAndTheNextCallRingsToo()
        {
            using var cloud = await CloudPhone.Consented();
            var phone = cloud.Phone;
            Directory.CreateDirectory(Path.Combine(cloud.Cloud.DataFolder, "la"));
            Call(cloud, "la-1");

            var ringing = await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportCallActivity);
            phone.Click(ringing.FindViewById(Resource.Id.btnAnwserCall));
            for (var i = 0; i < 3; i++)
            {
                await phone.AnswerPermission(true);
            }

            // The clinician's stream is subscribed and shown.
            var call = await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportActivity);
            await phone.WaitFor(() => call.FindViewById<ViewGroup>(Resource.Id.remoteVideoContainer).ChildCount > 0 ? call : null);

            phone.Click(call.FindViewById(Resource.Id.chatBtn));
            var chat = await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportChatActivity);
            await phone.WaitFor(() => chat.ViewModel.ChatMessages.FirstOrDefault(m => m.Message == "Hello, can you hear me?"));

            phone.Host.SendKeyDownUpSync(Keycode.Back);
            await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportActivity);
            phone.Click(call.FindViewById(Resource.Id.callEndBtn));
            await phone.Tap(new Gandalf.Classes.StringsIds("LiveAssistanceMessageHangUp").Text);
            await PairedPhone.Until(() => cloud.Stored().LiveSessions["la-1"].Ended != null);
            await phone.Tap(new Gandalf.Classes.StringsIds("ToolbarItemClose").Text);
            await phone.WaitFor(() => phone.Host.TopActivity as MainActivity);

            // A session after that rings as well, and is answered with the permissions given.
            Call(cloud, "la-2");
            phone.Click((await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportCallActivity)).FindViewById(Resource.Id.btnAnwserCall));
            var next = await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportActivity);
            await phone.WaitFor(() => next.FindViewById<ViewGroup>(Resource.Id.remoteVideoContainer).ChildCount > 0 ? next : null);
        }

        [Fact]
        public async Task ACallRejectedByThePhoneStopsRingingInTheApp()
        {
            using var cloud = await CloudPhone.Consented();
            var phone = cloud.Phone;
            Directory.CreateDirectory(Path.Combine(cloud.Cloud.DataFolder, "la"));
            Call(cloud, "la-1");
            await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportCallActivity);

            // The wearer rejects the call on the phone's own call screen (or a watch or car).
            phone.Host.RunOnMainSync(() => VoipCallConnectionService.CurrentVoipCallConnection.OnReject());

            await phone.WaitFor(() => phone.Host.TopActivity as MainActivity);
        }

        [Fact]
        public void TheProgressOfARightOnlySystemShowsTheRightInstrument()
        {
            new AppRig(onDevice: false);
            var ui = new Gandalf.ViewModels.OpenTok.LiveAssistanceUIViewModel(null);
            ui.UpdateProgress(0.5f, global::Model.HearingSystemConfiguration.RightOnly);
            Assert.Equal((false, true), (ui.LeftHiEnabled, ui.RightHiEnabled));
        }

        /// <summary>
        /// The clinic offers the session, and the push service hands its call to the app's
        /// messaging service.
        /// </summary>
        private static void Call(CloudPhone cloud, string session)
        {
            File.WriteAllText(Path.Combine(cloud.Cloud.DataFolder, "la", session + ".json"),
                "{\"SessionID\": \"" + session + "\", \"Token\": \"T1==token\", \"ApiKey\": \"46000000\", \"CallerName\": \"Anna\", \"HasVideo\": true, \"ChatLines\": [\"Hello, can you hear me?\"]}");
            var push = new Intent(Firebase.Messaging.FirebaseMessagingService.MessagingEvent);
            push.PutExtra("gn-type", "LiveAssistance").PutExtra("type", "StartCall").PutExtra("sessionid", session).PutExtra("tokenid", "T1==token")
                .PutExtra("apikey", "46000000").PutExtra("hasvideo", "1").PutExtra("callername", "Anna");
            cloud.Phone.Host.RunOnMainSync(() => new NotificationFirebaseListenerService().OnStartCommand(push, 0, 1));
        }

        [Fact]
        public async Task MyHearingOpensTheChecklistOfALiveSession()
        {
            // The clinic offers a session for the instruments: My hearing offers live assistance.
            using var cloud = await CloudPhone.Consented((folder, hiids) =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "la"));
                File.WriteAllText(Path.Combine(folder, "la", "la-1.json"), "{\"SessionID\": \"la-1\", \"Token\": \"T1==token\", \"ApiKey\": \"46000000\", \"HearingInstruments\": [{\"HIID\": \"" + hiids[0] + "\"}]}");
            });
            var phone = cloud.Phone;

            // The app asks once for the camera and microphone a call needs; the wearer says no.
            await phone.Tap(new Gandalf.Classes.StringsIds("ROSNewRsrLabelBeforeWeBeginLabelNo").Text);
            await phone.Tap("My hearing");
            await phone.Tap(Resources.Strings.LiveAssistanceFeatureNameHeader);

            await phone.WaitFor(() => phone.Host.TopActivity as LiveSupportChecklistActivity);
            await phone.Shown(Resources.Strings.LiveAssistanceCheckboxMicTitle);
        }
    }
}
