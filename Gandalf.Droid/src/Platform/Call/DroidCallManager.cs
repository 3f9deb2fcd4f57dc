/*
 * Answers whether the device is in a phone call by asking Android's telephony service on every
 * read of IsInCall, rather than tracking call events as they happen.
 */
using Common;
using Gandalf.Managers.CallManager;
using Android.Content;
using Android.Telephony;

namespace Gandalf.Droid.Platform.Call
{
    public class DroidCallManager : NotifyPropertyChangedBase, ICallManager
    {
        private readonly TelephonyManager TelephonyManager;

        private bool isInCall;

        public DroidCallManager(Context context)
        {
            TelephonyManager = TelephonyManager.FromContext(context);
        }

        // ICallManager

        private bool IsDroidInCall()
        {
            // Only the off-hook state counts, so a phone that is ringing but not yet answered
            // reports false, as does an idle one.
            return TelephonyManager.CallState == CallState.Offhook;
        }

        public bool IsInCall
        {
            get { return IsDroidInCall(); }
            private set { this.SetProperty(ref this.isInCall, value); }
        }
    }
}
