// Stand-in for MvvmCross 5.1 (not served): activities that report their life as events.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using MvvmCross.Base;

namespace MvvmCross.Platform.Droid.Platform
{
    /// <summary>
    /// The activity on top: the one last created or resumed, until it is destroyed.
    /// </summary>
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Platform.Droid.Views
{
    public interface IMvxEventSourceActivity
    {
        event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;

        event EventHandler ResumeCalled;

        event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;

        event EventHandler<MvxValueEventArgs<Bundle>> SaveInstanceStateCalled;

        event EventHandler DestroyCalled;
    }

    /// <summary>
    /// A plain activity that reports its life: CreateWillBeCalled comes before the base OnCreate
    /// runs; the other events after their step.
    /// </summary>
    public abstract class MvxEventSourceActivity : Activity, IMvxEventSourceActivity
    {
        protected MvxEventSourceActivity()
        {
        }

        protected MvxEventSourceActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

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
