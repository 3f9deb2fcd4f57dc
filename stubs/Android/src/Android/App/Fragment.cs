// Stand-in for Mono.Android (not served): Android.App.Fragment, the platform's part of an activity.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        public int Id { get; internal set; }

        public string Tag { get; internal set; }

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool IsAdded => Activity != null;

        /// <summary>
        /// No caller checks that overrides call these bases; Android throws SuperNotCalledException
        /// when a lifecycle override skips its base call.
        /// </summary>
        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }
}
