// Stand-in for Mono.Android (not served): Android.App.FragmentTransaction, a change of the platform fragments.
namespace Android.App
{
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly System.Collections.Generic.List<(int ContainerViewId, Fragment Fragment)> _replacements = new System.Collections.Generic.List<(int, Fragment)>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _replacements.Add((containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// The change is made on the main thread.
        /// </summary>
        public int Commit()
        {
            new OS.Handler(OS.Looper.MainLooper).Post(() => _replacements.ForEach(r => _manager.Replace(r.ContainerViewId, r.Fragment)));
            return -1;
        }
    }
}
