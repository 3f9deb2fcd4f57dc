// Stand-in for Mono.Android (not served): Android.Views.IWindowManager, the windows of the screen.
namespace Android.Views
{
    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// The host has one screen.
    /// </summary>
    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}
