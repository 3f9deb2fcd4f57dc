using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Gandalf.Droid;
using MvvmCross.Platform.Core;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The app's own start on the Android stand-in, as a phone starts it: the application on a
    /// fresh data folder (or on the one given, which stays for a later start), its OnCreate
    /// (Setup, App.Initialize), the launcher (SplashScreen, then AppStart and the startup
    /// rules). Disposing ends the app and clears what the start set.
    /// </summary>
    internal sealed class Phone : IDisposable
    {
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _data = Directory.CreateTempSubdirectory().FullName;

        public Phone(Action<Application> beforeStart = null, string data = null)
        {
            MvxSingleton.ClearAllSingletons();
            // A new process: the statics an earlier start in this one set are forgotten.
            global::Model.DeviceStorage.DestroyInstance();
            typeof(Gandalf.Droid.Platform.PlatformSingletons).GetField("_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(CyveZo.XPlatform.CloudAgentMobile.CloudAgent).GetField("_Token", statics).SetValue(null, null);
            typeof(CyveZo.XPlatform.CloudAgentMobile.CloudAgent).Assembly.GetType("CyveZo.XPlatform.CloudAgentMobile.CloudAgentMobile").GetField("_Token", statics).SetValue(null, null);
            NewModelUpdates();
            var geolocator = Plugin.Geolocator.CrossGeolocator.Current;
            foreach (var field in geolocator.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                field.SetValue(geolocator, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }

            Application.DataFolder = data ?? _data;
            Application = Host.NewApplication(typeof(GandalfApplication));
            beforeStart?.Invoke(Application);
            Host.CallApplicationOnCreate(Application);
            Application.StartActivity(new Intent(Application, typeof(SplashScreen)).AddFlags(ActivityFlags.NewTask));
            Host.RunOnMainSync(NewDemoModeHelper);
            Host.RunOnMainSync(NewRosCaches);
            NewRosPages();
            // The cloud's availability keeps the settings (analytics allowed, the last consent)
            // of the start that first used it: it keeps this start's.
            typeof(global::Cloud.CloudAvailabilityInfo).GetField("_persistenceManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, MvvmCross.Platform.Mvx.Resolve<global::Persistence.IPersistenceManager>());
        }

        public Instrumentation Host { get; } = new Instrumentation();

        public Application Application { get; }

        /// <summary>
        /// The model holds back its changes while an update runs, in statics: an update that an
        /// earlier start in this process left open (its main thread ended under it) holds back
        /// none of this start's.
        /// </summary>
        internal static void NewModelUpdates()
        {
            var type = typeof(global::Common.NotifyPropertyChangedBase);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            type.GetField("_updating", flags).SetValue(null, 0);
            ((System.Collections.IList)type.GetField("Pending", flags).GetValue(null)).Clear();
        }

        /// <summary>
        /// The remote services' caches took the process's cloud manager and hearing system when
        /// first used (by an earlier start in this process): they take this start's.
        /// </summary>
        private static void NewRosCaches()
        {
            var type = typeof(Gandalf.ROS.Common.ROSCacheHelper);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            var cloudManager = MvvmCross.Platform.Mvx.Resolve<global::Cloud.ICloudManager>();
            var property = type.GetProperty("CloudManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (property.GetValue(null) != cloudManager)
            {
                property.SetValue(null, cloudManager);
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
                var system = MvvmCross.Platform.Mvx.Resolve<global::Model.IHearingModel>().LiveHearingSystem;
                system.HearingSystemConfigurationChanged += (global::Model.HearingSystemConfigurationChanged)type.GetMethod("LiveHearingSystem_HearingSystemConfigurationChanged", flags).CreateDelegate(typeof(global::Model.HearingSystemConfigurationChanged));
                system.HearingSystemFittingChanged += (global::Model.HearingSystemFittingChanged)type.GetMethod("LiveHearingSystem_HearingSystemFittingChanged", flags).CreateDelegate(typeof(global::Model.HearingSystemFittingChanged));
            }
        }

        /// <summary>
        /// The remote services' pages took the process's cloud manager once per page type (when
        /// an earlier start in this process first showed one): they take this start's.
        /// </summary>
        private static void NewRosPages()
        {
            var cloudManager = MvvmCross.Platform.Mvx.Resolve<global::Cloud.ICloudManager>();
            foreach (var page in typeof(Gandalf.App).Assembly.GetTypes().Select(t => t.BaseType).Where(t => t != null && t.IsConstructedGenericType && !t.ContainsGenericParameters))
            {
                for (var type = page; type != null; type = type.BaseType)
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Gandalf.ROS.Common.ROSPageViewModel<,>))
                    {
                        type.GetProperty("CloudManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { cloudManager });
                    }
                }
            }
        }

        /// <summary>
        /// The demo mode helper took the process's hearing model and settings when first used (by
        /// an earlier start in this process): it takes this start's, and hears from them.
        /// </summary>
        private static void NewDemoModeHelper()
        {
            var type = typeof(Gandalf.Classes.DemoModeHelper);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            var model = MvvmCross.Platform.Mvx.Resolve<global::Model.IHearingModel>();
            type.GetField("hearingModel", flags).SetValue(null, model);
            type.GetField("persistenceManager", flags).SetValue(null, MvvmCross.Platform.Mvx.Resolve<global::Persistence.IPersistenceManager>());
            model.PropertyChanged += (System.ComponentModel.PropertyChangedEventHandler)type.GetMethod("Hm_PropertyChanged", flags).CreateDelegate(typeof(System.ComponentModel.PropertyChangedEventHandler));
            Gandalf.Classes.DemoModeHelper.Refresh();
        }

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

        /// <summary>
        /// Waits until the newest dialog or the top activity shows a text view with that text (its
        /// parents shown too).
        /// </summary>
        public Task<TextView> Shown(string text) => WaitFor(() =>
            Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Append(Host.TopActivity?.Window.DecorView).Where(v => v != null)
                .SelectMany(Views).OfType<TextView>().FirstOrDefault(t => t.Text == text && IsShown(t)));

        /// <summary>
        /// A finger on the shown text, once the main thread has settled.
        /// </summary>
        public async Task Tap(string text)
        {
            await Shown(text);
            Host.WaitForIdleSync();
            Click(await Shown(text));
        }

        /// <summary>
        /// A finger on the view: the first view from it up that takes clicks gets the click.
        /// </summary>
        public void Click(View view) => Host.RunOnMainSync(() =>
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Clickable && v.Enabled)
                {
                    v.PerformClick();
                    return;
                }
            }
        });

        /// <summary>
        /// The user's answer at the system's permission prompt, once it shows.
        /// </summary>
        public async Task AnswerPermission(bool allow)
        {
            await WaitFor(() => Host.PermissionRequest);
            Host.AnswerPermissionRequest(allow);
        }

        /// <summary>
        /// A first start with instruments paired, as a user goes through it: the terms accepted,
        /// location allowed, the entry flow on to the main screen, the app's background location
        /// request allowed; returns the main screen once both instruments are connected.
        /// </summary>
        public async Task<MainActivity> ToMainScreen()
        {
            await ThroughEntryFlow();
            await AnswerPermission(true);
            var system = MvvmCross.Platform.Mvx.Resolve<global::Model.IHearingModel>().CurrentHearingSystem;
            return await WaitFor(() => Host.TopActivity is MainActivity main && system.HILeft.State == global::Model.HearingInstrumentState.Connected
                && system.HIRight.State == global::Model.HearingInstrumentState.Connected ? main : null);
        }

        /// <summary>
        /// The terms accepted, location allowed, and the entry flow's last page left.
        /// </summary>
        public async Task ThroughEntryFlow()
        {
            await Tap(new Gandalf.Classes.StringsIds("ConsentPopupToolbarItemAgree").Text);
            await Tap(new Gandalf.Classes.StringsIds("GCLocationPermissionAllowButtonLabel").Text);
            await AnswerPermission(true);
            await Tap(new Gandalf.Classes.StringsIds("EntryflowButtonContinue").Text);
        }

        private static bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }

            return true;
        }

        public void Dispose()
        {
            // What the app keeps running off its main thread ends with it, as with its process:
            // the connection to its instruments, and the activity log's retry timer (left on,
            // it would send a later start's log).
            global::Common.Singleton.GetSingleton<global::Model.IConnectionManager>()?.DisconnectAsync().Wait();
            if (MvvmCross.Platform.Mvx.CanResolve<Gandalf.ADLManager>())
            {
                var adl = typeof(Gandalf.ADLManager).GetField("sendAdlTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                (adl.GetValue(MvvmCross.Platform.Mvx.GetSingleton<Gandalf.ADLManager>()) as global::Common.Timer)?.StopTimer();
            }

            Host.Finish();
            MvxSingleton.ClearAllSingletons();
            Application.DataFolder = null;
            Environment.SetEnvironmentVariable("HOME", _home);
            for (var attempt = 0; Directory.Exists(_data); attempt++)
            {
                try { Directory.Delete(_data, true); }
                catch (IOException) when (attempt < 20) { Thread.Sleep(50); }
            }
        }

        /// <summary>
        /// A finger put down on the view at x (half way down it), moved in steps to toX and lifted
        /// there, on the main thread.
        /// </summary>
        public void Drag(View view, float x, float toX) => Host.RunOnMainSync(() =>
        {
            var y = view.Height / 2f;
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            for (var step = 1; step <= 4; step++)
            {
                view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, x + (toX - x) * step / 4, y, 0));
            }

            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, toX, y, 0));
        });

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
    }
}
