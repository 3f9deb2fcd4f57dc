// Stand-in for MvvmCross 5.1 (not served): activities that report their life as events.
using System;
using Android.App;
using Android.Content;
using Android.OS;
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
}
