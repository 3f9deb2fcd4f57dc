// Stand-in for Mono.Android (not served): Android.App.FragmentManager, the platform fragments of an activity.
using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Holds the platform fragments of an activity. A fragment put into a container is attached,
    /// created and its view put in the container; the one it replaces is taken out.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        public IList<Fragment> Fragments => _fragments.ToList();

        public Fragment FindFragmentById(int id) => _fragments.LastOrDefault(f => f.Id == id);

        public T FindFragmentById<T>(int id) where T : Fragment => FindFragmentById(id) as T;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// A fragment that a layout names is added at once with the element's id; its view takes
        /// the element's place.
        /// </summary>
        internal View AddFromLayout(Fragment fragment, int id, ViewGroup parent)
        {
            fragment.Id = id;
            fragment.Activity = _activity;
            _fragments.Add(fragment);
            fragment.OnAttach(_activity);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), parent, null);
            if (fragment.View != null)
            {
                fragment.View.Id = id;
            }

            return fragment.View;
        }

        internal void Replace(int containerViewId, Fragment fragment)
        {
            var container = _activity.FindViewById(containerViewId) as ViewGroup;
            foreach (var old in _fragments.Where(f => f.Id == containerViewId).ToList())
            {
                _fragments.Remove(old);
                if (old.View != null)
                {
                    container?.RemoveView(old.View);
                }

                old.OnPause();
                old.OnStop();
                old.OnDestroy();
                old.Activity = null;
            }

            fragment.Id = containerViewId;
            fragment.Activity = _activity;
            _fragments.Add(fragment);
            fragment.OnAttach(_activity);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(_activity.LayoutInflater, container, null);
            if (fragment.View != null)
            {
                container?.AddView(fragment.View);
            }

            fragment.OnStart();
            fragment.OnResume();
        }
    }
}
