// Stand-in for Mono.Android (not served): Android.App.FragmentManager, the platform fragments of an activity.
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    /// <summary>
    /// The platform fragments of an activity; the host adds none (no layout puts one in).
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager()
        {
        }

        public IList<Fragment> Fragments => _fragments.ToList();

        public Fragment FindFragmentById(int id) => _fragments.LastOrDefault(f => f.Id == id);

        public T FindFragmentById<T>(int id) where T : Fragment => FindFragmentById(id) as T;
    }
}
