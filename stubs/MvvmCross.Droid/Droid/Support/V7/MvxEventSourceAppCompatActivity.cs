// Stand-in for MvvmCross 5.1 (not served): an app-compat activity that reports its life as events.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using MvvmCross.Base;
using MvvmCross.Platform.Droid.Views;

namespace MvvmCross.Droid.Support.V7.AppCompat.EventSource
{
    /// <summary>
    /// CreateWillBeCalled comes before the base OnCreate runs; the other events after their step.
    /// </summary>
    public abstract class MvxEventSourceAppCompatActivity : AppCompatActivity, IMvxEventSourceActivity
    {
        protected MvxEventSourceAppCompatActivity()
        {
        }

        protected MvxEventSourceAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// This stub raises only these five events. The library's class also reports start,
        /// restart, pause, stop and activity results.
        /// </summary>
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;

        public event EventHandler ResumeCalled;

        public event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;

        public event EventHandler<MvxValueEventArgs<Bundle>> SaveInstanceStateCalled;

        public event EventHandler DestroyCalled;

        protected override void OnCreate(Bundle bundle)
        {
            CreateWillBeCalled?.Invoke(this, new MvxValueEventArgs<Bundle>(bundle));
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ResumeCalled?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            NewIntentCalled?.Invoke(this, new MvxValueEventArgs<Intent>(intent));
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            SaveInstanceStateCalled?.Invoke(this, new MvxValueEventArgs<Bundle>(outState));
            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            DestroyCalled?.Invoke(this, EventArgs.Empty);
            base.OnDestroy();
        }
    }
}
