// Stand-in for Mono.Android (not served): Android.Content.PM.LaunchMode, how an activity is started into a task.
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }
}
