// Stand-in for Mono.Android (not served): Android.App.Result, how an activity ended for its caller.
namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}
