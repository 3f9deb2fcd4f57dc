// Stand-in for Plugin.CurrentActivity (not served): the activity the app is showing.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    /// <summary>
    /// Holds the activity the app says is current.
    /// </summary>
    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
