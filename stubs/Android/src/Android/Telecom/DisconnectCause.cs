// Stand-in for Mono.Android (not served): Android.Telecom.DisconnectCause, why a call ended.
namespace Android.Telecom
{
    public class DisconnectCause : Java.Lang.Object
    {
        public DisconnectCause(Causes code)
        {
            Code = code;
        }

        public Causes Code { get; }
    }
}
