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
    }
}
