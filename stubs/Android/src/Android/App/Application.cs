// Stand-in for Mono.Android (not served): Android.App.Application, the app's process-wide context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// Holds what every context of the process shares. The app's files, cache and preferences are
    /// kept under the data folder the host sets, so a later start finds what an earlier one wrote;
    /// without one, files go to a folder of the package under the user's local data and
    /// preferences are kept in memory for the life of the process.
    /// </summary>
    public class Application : ContextWrapper
    {
        private static Application _context;
        private bool _ended;
        private static Instrumentation _instrumentation;
        private static string _dataFolder;

        private readonly Dictionary<string, ISharedPreferences> _preferences = new Dictionary<string, ISharedPreferences>();
        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private readonly Lazy<BluetoothManager> _bluetoothManager = new Lazy<BluetoothManager>(() => new BluetoothManager());
        private readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();
        private readonly List<Intent> _startedActivities = new List<Intent>();
        private readonly List<Activity> _liveActivities = new List<Activity>();
        private readonly List<Intent> _startedServices = new List<Intent>();
        private readonly Dictionary<Type, Service> _runningServices = new Dictionary<Type, Service>();
        private readonly Lazy<Resources> _resources = new Lazy<Resources>(() => new Resources());
        private readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();
        private readonly Lazy<ApplicationInfo> _applicationInfo;

        /// <summary>
        /// What an application hears of the life of its activities.
        /// </summary>
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }

        public Application()
        {
            _applicationInfo = new Lazy<ApplicationInfo>(() => new ApplicationInfo(this));
            Interlocked.CompareExchange(ref _context, this, null);
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _applicationInfo = new Lazy<ApplicationInfo>(() => new ApplicationInfo(this));
            Interlocked.CompareExchange(ref _context, this, null);
        }

        /// <summary>
        /// A process has one application: the first one made. When the app makes none, the host
        /// makes a plain one, as Android does for an app that declares no Application class.
        /// </summary>
        public static Context Context
        {
            get
            {
                if (_context == null)
                {
                    new Application();
                }

                return _context;
            }
        }

        /// <summary>
        /// The app's data folder on this host (files/, cache/, shared_prefs/), set by the host
        /// before it makes the application. As on Xamarin.Android, HOME then names the files
        /// folder, and so does .NET's personal folder (on this host the XDG documents folder, set
        /// in a user-dirs.dirs of the data folder).
        /// </summary>
        public static string DataFolder
        {
            get => _dataFolder;
            set
            {
                _dataFolder = value;
                if (value != null)
                {
                    var files = Path.Combine(value, "files");
                    Directory.CreateDirectory(files);
                    Environment.SetEnvironmentVariable("HOME", files);
                    File.WriteAllText(Path.Combine(value, "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{files}\"\n");
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", value);
                }
            }
        }

        /// <summary>
        /// The application made so far, if any (Context makes a plain one when there is none).
        /// </summary>
        internal static Application Current => _context;

        /// <summary>
        /// The host's instrumentation makes the application the process's, and from then on
        /// brings up the activities it starts; null for both forgets them.
        /// </summary>
        internal static void Attach(Application application, Instrumentation instrumentation)
        {
            if (_context != null && _context != application)
            {
                _context._ended = true;
            }

            _context = application;
            _instrumentation = instrumentation;
        }

        internal static Instrumentation Instrumentation => _instrumentation;

        public override Context ApplicationContext => this;

        public override Resources Resources => _resources.Value;

        public override Resources.Theme Theme { get; } = new Resources.Theme();

        public override PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// The intents of the activities started so far, oldest first: the host decides which it
        /// brings up (the stand-in has no activity manager of its own).
        /// </summary>
        public IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (_startedActivities)
                {
                    return _startedActivities.ToList();
                }
            }
        }

        /// <summary>
        /// The intents of the services started and not stopped since.
        /// </summary>
        public IReadOnlyList<Intent> StartedServices
        {
            get
            {
                lock (_startedServices)
                {
                    return _startedServices.ToList();
                }
            }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_lifecycleCallbacks)
            {
                _lifecycleCallbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_lifecycleCallbacks)
            {
                _lifecycleCallbacks.Remove(callback);
            }
        }

        /// <summary>
        /// The activities created and not yet destroyed, oldest first: the host keeps them all in one task.
        /// </summary>
        internal IReadOnlyList<Activity> LiveActivities
        {
            get
            {
                lock (_liveActivities)
                {
                    return _liveActivities.ToList();
                }
            }
        }

        internal void ActivityAlive(Activity activity, bool alive)
        {
            lock (_liveActivities)
            {
                if (alive)
                {
                    _liveActivities.Add(activity);
                }
                else
                {
                    _liveActivities.Remove(activity);
                }
            }
        }

        internal void DispatchActivityLifecycle(Action<IActivityLifecycleCallbacks> notify)
        {
            List<IActivityLifecycleCallbacks> callbacks;
            lock (_lifecycleCallbacks)
            {
                callbacks = _lifecycleCallbacks.ToList();
            }

            callbacks.ForEach(notify);
        }

        public override void StartActivity(Intent intent)
        {
            lock (_startedActivities)
            {
                _startedActivities.Add(intent);
            }

            _instrumentation?.Started(intent);
        }

        /// <summary>
        /// The system brings a service of the app up on the main thread: made and created at its
        /// first start, then each start is a command.
        /// </summary>
        public override ComponentName StartService(Intent intent)
        {
            lock (_startedServices)
            {
                _startedServices.Add(intent);
            }

            var type = intent.Component?.PackageName != PackageName ? null : Java.Lang.Class.ForName(intent.Component.ClassName).Type;
            if (typeof(Service).IsAssignableFrom(type))
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (!_runningServices.TryGetValue(type, out var service))
                    {
                        _runningServices[type] = service = (Service)Activator.CreateInstance(type, true);
                        service.OnCreate();
                    }

                    service.OnStartCommand(intent, 0, _runningServices.Count);
                });
            }

            return intent.Component;
        }

        public override bool StopService(Intent intent)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                var type = _runningServices.Keys.FirstOrDefault(t => Java.Lang.Class.FromType(t).Name == intent.Component?.ClassName);
                if (type != null && _runningServices.Remove(type, out var service))
                {
                    service.OnDestroy();
                }
            });
            lock (_startedServices)
            {
                return _startedServices.RemoveAll(i => Equals(i.Component?.ClassName, intent.Component?.ClassName)) > 0;
            }
        }

        /// <summary>
        /// The package the app's manifest names; without one, the namespace of the application
        /// class in lower case.
        /// </summary>
        public override string PackageName => ResourceTable.App.PackageName ?? (GetType().Namespace ?? GetType().Name).ToLowerInvariant();

        public override Java.IO.File FilesDir => Folder("files");

        private Java.IO.File Folder(string name)
        {
            var path = Path.Combine(_dataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PackageName), name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            if (_ended && _context is Application current)
            {
                // A process holds one application: a context an earlier start left behind (in a
                // static of the app) reaches the preferences of the one the host made since.
                return current.GetSharedPreferences(name, mode);
            }

            lock (_preferences)
            {
                if (!_preferences.TryGetValue(name, out var preferences))
                {
                    preferences = new SharedPreferencesImpl(_dataFolder == null ? null : Path.Combine(_dataFolder, "shared_prefs", name + ".xml"));
                    _preferences.Add(name, preferences);
                }

                return preferences;
            }
        }

        /// <summary>
        /// Each system service is made once, on first use; the host has none besides these.
        /// </summary>
        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    service = MakeSystemService(name);
                    if (service != null)
                    {
                        _services.Add(name, service);
                    }
                }

                return service;
            }
        }

        private Java.Lang.Object MakeSystemService(string name)
        {
            switch (name)
            {
                case BluetoothService:
                    return _bluetoothManager.Value;
                case NotificationService:
                    return new NotificationManager();
                case ActivityService:
                    return new ActivityManager();
                case AudioService:
                    return new Media.AudioManager();
                case KeyguardService:
                    return new KeyguardManager();
                case InputMethodService:
                    return new Views.InputMethods.InputMethodManager();
                case ConnectivityService:
                    return new Net.ConnectivityManager();
                case TelecomService:
                    return new Telecom.TelecomManager();
                case TelephonyService:
                    return new Telephony.TelephonyManager();
                case LayoutInflaterService:
                    return Views.LayoutInflater.From(this);
                default:
                    return null;
            }
        }

        public override Java.IO.File CacheDir => Folder("cache");

        public override AssetManager Assets { get; } = new AssetManager();

        public override ContentResolver ContentResolver { get; } = new ContentResolver();

        public override ApplicationInfo ApplicationInfo => _applicationInfo.Value;

        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                if (_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter));
            }

            return null;
        }

        /// <summary>
        /// Each receiver whose filter has the intent's action gets it on the main thread.
        /// </summary>
        public override void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (_receivers)
            {
                receivers = _receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            }

            var mainHandler = new Handler(Looper.MainLooper);
            foreach (var receiver in receivers)
            {
                mainHandler.Post(() => receiver.OnReceive(this, intent));
            }
        }
    }
}
