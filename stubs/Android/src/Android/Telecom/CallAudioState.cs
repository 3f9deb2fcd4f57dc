// Stand-in for Mono.Android (not served): Android.Telecom.CallAudioState, where a call's sound goes.

namespace Android.Telecom
{
    public class CallAudioState : Java.Lang.Object
    {
    }
}
