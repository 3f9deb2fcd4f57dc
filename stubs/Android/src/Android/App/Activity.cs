// Stand-in for Mono.Android (not served): Android.App.Activity, one screen of the app and its life.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// The host brings an activity through its life with the Perform* calls, in Android's order
    /// (create, start, resume, pause, stop, destroy); each runs the activity's own On* method, whose
    /// base tells the application's lifecycle callbacks. Its views live in the window's content frame,
    /// which is attached when the activity first resumes.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private readonly Lazy<Window> _window;
        private readonly Lazy<FragmentManager> _fragmentManager;
        private bool _visible;

        public Activity()
        {
            _window = new Lazy<Window>(() => new Window(this));
            _fragmentManager = new Lazy<FragmentManager>(() => new FragmentManager(this));
            AttachBaseContext(Application.Context);
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _window = new Lazy<Window>(() => new Window(this));
            _fragmentManager = new Lazy<FragmentManager>(() => new FragmentManager(this));
            AttachBaseContext(Application.Context);
        }

        public virtual Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public Application Application => (Application)Application.Context;

        public Window Window => _window.Value;

        public FragmentManager FragmentManager => _fragmentManager.Value;

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// Whether the activity is between resume and pause.
        /// </summary>
        internal bool IsResumed { get; private set; }

        internal bool IsStarted { get; private set; }

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public IWindowManager WindowManager { get; } = new WindowManager();

        public string Title { get; set; } = string.Empty;

        public bool IsTaskInBack { get; private set; }

        /// <summary>
        /// Always reports true and ignores nonRoot here, unlike Android, where a false nonRoot
        /// moves the task only from its root activity and the result tells whether it moved.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot) => IsTaskInBack = true;

        public View CurrentFocus => Window.DecorView.FindViewTraversal(v => v.IsFocused);

        public virtual void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.ContentParent);
        }

        public virtual void SetContentView(View view)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.ContentParent.RemoveAllViews();
            Window.ContentParent.AddView(view, @params);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// Runs the action now when called on the main thread, else queues it there.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        /// <summary>
        /// Marks the activity finishing; the host destroys it.
        /// </summary>
        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Application.Instrumentation?.Finished(this);
            }
        }

        /// <summary>
        /// Finishes only this activity in this stub, unlike Android, which also finishes the
        /// activities below it in the task that share its affinity.
        /// </summary>
        public void FinishAffinity() => Finish();

        public virtual void OnBackPressed() => Finish();

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// The request code is dropped here, so OnActivityResult is never called with it, unlike
        /// Android, which hands the started activity's result back with that code.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        /// <summary>
        /// Asks the user for permissions the app lacks: the host shows the system's prompt (see
        /// Instrumentation.PermissionRequest), whose answer comes to OnRequestPermissionsResult.
        /// With all granted, or none the prompt may still ask for, the answer comes at once.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var ask = permissions.Any(p => PackageManager.CheckPermission(p, PackageName) != Permission.Granted && PackageManager.MayAsk(p));
            if (!ask || Application.Instrumentation == null || !Application.Instrumentation.Ask(this, permissions, requestCode))
            {
                var results = Array.ConvertAll(permissions, p => PackageManager.CheckPermission(p, PackageName));
                new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
            }
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, where the given animations replace the
        /// default transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState) =>
            Application.DispatchActivityLifecycle(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart() => Application.DispatchActivityLifecycle(c => c.OnActivityStarted(this));

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume() => Application.DispatchActivityLifecycle(c => c.OnActivityResumed(this));

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause() => Application.DispatchActivityLifecycle(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application.DispatchActivityLifecycle(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application.DispatchActivityLifecycle(c => c.OnActivityDestroyed(this));

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState) =>
            Application.DispatchActivityLifecycle(c => c.OnActivitySaveInstanceState(this, outState));

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnUserLeaveHint()
        {
        }

        /// <summary>
        /// Whether this is the oldest activity alive, the root of the app's task.
        /// </summary>
        public bool IsTaskRoot => Application.LiveActivities.FirstOrDefault() == this;

        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.ActivityAlive(this, true);
            OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                // Runs straight after OnCreate and before any start here, unlike Android, which
                // calls OnRestoreInstanceState and then OnPostCreate only after OnStart.
                OnRestoreInstanceState(savedInstanceState);
            }

            OnPostCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
            IsStarted = true;
            DispatchFragments(FragmentState.Started);
        }

        public void PerformRestart()
        {
            OnRestart();
            PerformStart();
        }

        public void PerformResume()
        {
            OnResume();
            IsResumed = true;
            DispatchFragments(FragmentState.Resumed);
            OnPostResume();
            if (!_visible)
            {
                _visible = true;
                Window.DecorView.DispatchAttachedToWindow();
                OnAttachedToWindow();
            }
        }

        public void PerformPause()
        {
            IsResumed = false;
            DispatchFragments(FragmentState.Started);
            OnPause();
        }

        public void PerformStop()
        {
            IsStarted = false;
            DispatchFragments(FragmentState.Created);
            OnStop();
        }

        public void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        public void PerformDestroy()
        {
            DispatchFragments(FragmentState.Destroyed);
            OnDestroy();
            IsDestroyed = true;
            Application.ActivityAlive(this, false);
            if (_visible)
            {
                _visible = false;
                Window.DecorView.DispatchDetachedFromWindow();
                OnDetachedFromWindow();
            }
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// Brings the fragments of the activity to the activity's state.
        /// </summary>
        internal virtual void DispatchFragments(FragmentState state)
        {
        }
    }
}
