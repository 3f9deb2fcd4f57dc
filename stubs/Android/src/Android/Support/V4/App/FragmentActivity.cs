// Stand-in for the Android support library (not served): Android.Support.V4.App.FragmentActivity, an activity that holds support fragments.
using System;
using Android.App;
using Android.Runtime;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Its fragments follow its life: they start, resume, pause, stop and are destroyed with it.
    /// </summary>
    public class FragmentActivity : Activity
    {
        private readonly Lazy<FragmentManager> _supportFragmentManager;

        public FragmentActivity()
        {
            _supportFragmentManager = new Lazy<FragmentManager>(() => new FragmentManager(this, null));
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _supportFragmentManager = new Lazy<FragmentManager>(() => new FragmentManager(this, null));
        }

        public FragmentManager SupportFragmentManager => _supportFragmentManager.Value;

        /// <summary>
        /// Back undoes the last fragment transaction of the back stack, if any, before it finishes
        /// the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        internal override void DispatchFragments(FragmentState state)
        {
            if (state != FragmentState.Destroyed)
            {
                SupportFragmentManager.ExecutePendingTransactions();
            }

            SupportFragmentManager.MoveTo(state);
        }
    }
}
