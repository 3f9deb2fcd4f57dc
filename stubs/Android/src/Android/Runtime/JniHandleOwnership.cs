// Stand-in for Mono.Android (not served): Android.Runtime.JniHandleOwnership, how a peer holds its Java handle.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}
