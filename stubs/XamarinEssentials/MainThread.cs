// Stand-in for Xamarin.Essentials (served 1.8.1 throws on this platform): the UI thread.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// No UI thread of its own: the calling thread serves as the main thread.
    /// </summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return funcTask();
        }
    }
}
