/*
 * Android application object that runs app-wide startup and turns activity lifecycle events into
 * calls on the shared app-state manager. OnCreate initializes platform singletons, language
 * mapping, these lifecycle callbacks, Xamarin.Essentials and the MvvmCross setup, in that order.
 * The callbacks resolve IAppStateManager, ADLManager and IVoipManager from the MvvmCross
 * container, so they rely on setup having registered them. Resume events also publish the current
 * activity and redirect a live-support screen to the splash screen when no call is active.
 */
using System;
using Gandalf.Droid.Platform;
using Gandalf.Droid.Platform.Language;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Common.Logging;
using Plugin.CurrentActivity;
using Gandalf.Cross;
using Gandalf.Droid.Areas.Personal.LiveSupport;
using Gandalf.Managers.VoipManager;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using Model.Managers;
using Xamarin.Essentials;

namespace Gandalf.Droid
{

    [Application]
    public class GandalfApplication : Application, Application.IActivityLifecycleCallbacks
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GandalfApplication>();
        /// <summary>
        /// Xamarin.Android calls this constructor when it wraps an existing Java instance, passing
        /// the handle and its ownership to the base class.
        /// </summary>
        public GandalfApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public GandalfApplication()
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            PlatformSingletons.Init();

            Language.MapDeprecatedISOCodesToCurrentCulture();

            // Registered before MvvmCross is initialized; the callbacks only resolve services when
            // an activity event fires, which happens after Application.OnCreate has returned.
            RegisterActivityLifecycleCallbacks(this);
            
            Xamarin.Essentials.Platform.Init(this);

            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // A non-null saved state means the activity is being re-created from earlier saved
            // state; the splash screen is left out of this start notification.
            if (savedInstanceState != null && !(activity is SplashScreen))
                Mvx.GetSingleton<IAppStateManager>().OnStart();
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Called whenever an activity moves into the background
        /// </summary>
        public void OnActivityPaused(Activity activity)
        {
            Mvx.GetSingleton<IAppStateManager>().OnLostFocus();
        }
        
        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;

            // need to render live support call if one is ongoing
            if (activity is LiveSupportCallActivity && !Mvx.Resolve<IVoipManager>().IsInCall())
            {
                // should never end up in this state, but if it
                // happens try to render a splash screen and kill 
                // the live support call activity
                StartSplashScreen();
                // Execution continues after Finish, so the ADL and app-state steps below still run
                // for this activity.
                activity.Finish();
            }

            if(!(activity is SplashScreen)) {
                logger.Info("Resumed activity {0}, will send ADL data if needed", activity.GetType().FullName);
                Mvx.GetSingleton<ADLManager>().SendADLDataIfNeeded();
            }

            Gandalf.ROS.RosNotificationHelper.HandleAppActivated();
            Mvx.GetSingleton<IAppStateManager>().OnResume();
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        private void StartSplashScreen()
        {
            Intent launchIntent = new Intent(this, typeof(SplashScreen));
            // NewTask is needed when starting an activity from the application context, and
            // ClearTask drops the existing activity stack so the splash screen becomes the task
            // root.
            launchIntent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

            StartActivity(launchIntent);
        }

    }
}
