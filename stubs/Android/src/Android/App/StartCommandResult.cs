// Stand-in for Mono.Android (not served): Android.App.StartCommandResult, what a service asks after a start.
namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }
}
