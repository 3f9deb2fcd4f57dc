// Stand-in for Mono.Android (not served): Android.App.Importance, how much a process matters to the system.
namespace Android.App
{
    public enum Importance
    {
        Foreground = 100,
        Visible = 200,
        Service = 300,
        Cached = 400,
        Gone = 1000,
    }
}
