// Stand-in for the Android support library (not served): Android.Support.V4.App.Fragment, a part of an activity with its own life.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Its fragment manager brings it through its life: attach, create, create view, view
    /// created, activity created, start, resume, and back through pause, stop, destroy view,
    /// destroy, detach.
    /// </summary>
    [Register("android/support/v4/app/Fragment")]
    public class Fragment : Java.Lang.Object
    {
        private FragmentManager mChildFragmentManager;

        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        /// <summary>
        /// Falls back to the application's resources when the fragment has no activity, unlike the
        /// support library, which throws IllegalStateException for a fragment that is not attached;
        /// GetString takes on this fallback.
        /// </summary>
        public Resources Resources => (Context ?? Application.Context).Resources;

        public FragmentManager FragmentManager { get; internal set; }

        public FragmentManager ChildFragmentManager => mChildFragmentManager ??= new FragmentManager(Activity, this);

        public Fragment ParentFragment { get; internal set; }

        public int Id { get; internal set; }

        public string Tag { get; internal set; }

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool RetainInstance { get; set; }

        public bool IsAdded => Activity != null && !IsRemoving;

        public bool IsRemoving { get; internal set; }

        public bool IsDetached { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool IsResumed { get; internal set; }

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;

        public bool IsMenuVisible { get; private set; } = true;

        public virtual bool UserVisibleHint { get; set; } = true;

        public Java.Lang.Object EnterTransition { get; set; }

        public Java.Lang.Object ExitTransition { get; set; }

        public Java.Lang.Object ReturnTransition { get; set; }

        /// <summary>
        /// The animation of the fragment's view as it is added or removed; none unless the
        /// fragment makes one.
        /// </summary>
        public virtual Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;

        public virtual void SetMenuVisibility(bool menuVisible) => IsMenuVisible = menuVisible;

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        /// <summary>
        /// The request goes straight to the activity, so the result reaches the activity's
        /// OnActivityResult and not this fragment's, unlike the support library, which routes it
        /// back to the fragment that asked.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);

        /// <summary>
        /// Likewise, the answer goes to the activity's OnRequestPermissionsResult, not to this
        /// fragment's as in the support library.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Activity.RequestPermissions(permissions, requestCode);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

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

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal void DispatchState(FragmentState state) => mChildFragmentManager?.MoveTo(state);

        internal FragmentManager ChildManager => mChildFragmentManager;

        /// <summary>
        /// Passes no saved state: savedInstanceState is always null here.
        /// </summary>
        internal virtual View PerformCreateView(LayoutInflater inflater, ViewGroup container) => OnCreateView(inflater, container, null);

        internal virtual void PerformStart()
        {
        }

        internal virtual void PerformStop()
        {
        }

        internal virtual void PerformDestroyView()
        {
        }
    }
}
