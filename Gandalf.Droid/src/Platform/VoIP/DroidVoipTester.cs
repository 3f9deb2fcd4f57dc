/*
 * Reports the given VoIP call to Android as incoming, through
 * NotificationFirebaseListenerService.ReportIncomingCallToOS. Before that, it gives the call a new
 * random CallID and sets SuspendRendezvousService in its payload, and both changes are made on the
 * caller's own object.
 */
using System;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using Gandalf.Droid.Platform.Notifications;
using Gandalf.Managers.VoipManager;

namespace Gandalf.Droid.Platform.VoIP
{
    public class DroidVoipTester : IVoipTester
    {
        public DroidVoipTester() { }

        public void ReportIncomingCall(VoipCallInfo callInfo)
        {
            callInfo.CallID = Guid.NewGuid();
            callInfo.Payload.SuspendRendezvousService = true;
            NotificationFirebaseListenerService.ReportIncomingCallToOS(callInfo);
        }
    }
}
