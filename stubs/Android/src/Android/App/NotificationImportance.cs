// Stand-in for Mono.Android (not served): Android.App.NotificationImportance, how much a channel's notifications interrupt.
namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }
}
