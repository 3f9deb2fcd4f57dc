using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Gandalf.Droid;
using MvvmCross.Platform.Core;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The app's own start on the Android stand-in, as a phone starts it: the application on a
    /// fresh data folder, its OnCreate (Setup, App.Initialize), the launcher (SplashScreen, then
    /// AppStart and the startup rules). Disposing ends the app and clears what the start set.
    /// </summary>
    internal sealed class Phone : IDisposable
    {
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _data = Directory.CreateTempSubdirectory().FullName;

        public Phone(Action<Application> beforeStart = null)
        {
            MvxSingleton.ClearAllSingletons();
            // A new process's statics: the platform singletons (persistence, logging) are made again for this application.
            typeof(GandalfApplication).Assembly.GetType("Gandalf.Droid.Platform.PlatformSingletons")
                .GetField("_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Application.DataFolder = _data;
            Application = Host.NewApplication(typeof(GandalfApplication));
            beforeStart?.Invoke(Application);
            Host.CallApplicationOnCreate(Application);
            Application.StartActivity(new Intent(Application, typeof(SplashScreen)).AddFlags(ActivityFlags.NewTask));
        }

        public Instrumentation Host { get; } = new Instrumentation();

        public Application Application { get; }

        /// <summary>
        /// Asks on the main thread until there is an answer (20 s at most).
        /// </summary>
        public async Task<T> WaitFor<T>(Func<T> find) where T : class
        {
            for (var i = 0; i < 200; i++)
            {
                T found = null;
                Host.RunOnMainSync(() => found = find());
                if (found != null)
                {
                    return found;
                }

                await Task.Delay(100);
            }

            throw new TimeoutException("not shown; on top: " + Host.TopActivity?.GetType().Name);
        }

        public static IEnumerable<View> Views(View view) =>
            new[] { view }.Concat(view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views(group.GetChildAt(i))) : Enumerable.Empty<View>());

        public void Dispose()
        {
            Host.Finish();
            MvxSingleton.ClearAllSingletons();
            Application.DataFolder = null;
            Environment.SetEnvironmentVariable("HOME", _home);
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// The shown view with that text (a view none of whose parents is hidden), in the newest
        /// dialog that holds one, else in the top activity: waited for as <see cref="WaitFor"/>.
        /// </summary>
        public Task<View> Shown(string text) => WaitFor(() => Host.Dialogs.Reverse().Select(d => d.Window.DecorView)
            .Concat(new[] { Host.TopActivity?.Window.DecorView }).Where(root => root != null)
            .Select(root => ShownViews(root).FirstOrDefault(v => (v as Android.Widget.TextView)?.Text == text)).FirstOrDefault(v => v != null));

        /// <summary>
        /// A finger down and up on the shown view with that text.
        /// </summary>
        public async Task Tap(string text) => Touch(await Shown(text));

        /// <summary>
        /// A finger down and up on the view, on the main thread: the first view from it up to the
        /// window that takes the touch gets it; an item of a list is clicked by its list.
        /// </summary>
        public void Touch(View view) => Host.RunOnMainSync(() =>
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0)))
                {
                    v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0));
                    return;
                }

                if (v.Parent is Android.Widget.AdapterView list)
                {
                    list.PerformItemClick(v, list.IndexOfChild(v), 0);
                    return;
                }
            }
        });

        private static IEnumerable<View> ShownViews(View view) => view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { view }.Concat(view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => ShownViews(group.GetChildAt(i))) : Enumerable.Empty<View>());
    }
}
