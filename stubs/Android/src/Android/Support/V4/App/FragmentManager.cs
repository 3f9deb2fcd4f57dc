// Stand-in for the Android support library (not served): Android.Support.V4.App.FragmentManager, the fragments of an activity or fragment.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Keeps the fragments added to its host in order and brings each to the host's state.
    /// Committed transactions run on the main thread, in order; those added to the back stack are
    /// undone by PopBackStack. As on Android, a fragment that such a transaction takes off loses
    /// only its view, and gets a new one when it is put back; it is destroyed with its host.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly Fragment _parent;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<Fragment> _inBackStack = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private FragmentState _state = FragmentState.Created;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            _parent = parent;
        }

        public IList<Fragment> Fragments => _added.ToList();

        public int BackStackEntryCount => _backStack.Count;

        public bool IsDestroyed => _state == FragmentState.Destroyed;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Only fragments that are added now are searched, newest first; unlike the support
        /// library, a fragment held on the back stack is not found.
        /// </summary>
        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id);

        /// <summary>
        /// Same search by tag, so a fragment held on the back stack gives null here too.
        /// </summary>
        public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag);

        public void PopBackStack() => new Handler(Looper.MainLooper).Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0)
            {
                return false;
            }

            var transaction = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            transaction.Undo();
            return true;
        }

        public bool ExecutePendingTransactions()
        {
            var ran = false;
            while (true)
            {
                FragmentTransaction transaction;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return ran;
                    }

                    transaction = _pending[0];
                    _pending.RemoveAt(0);
                }

                Run(transaction);
                ran = true;
            }
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (_pending)
            {
                _pending.Add(transaction);
            }

            new Handler(Looper.MainLooper).Post(() => ExecutePendingTransactions());
        }

        internal void Run(FragmentTransaction transaction)
        {
            transaction.Do();
            if (transaction.AddedToBackStack)
            {
                _backStack.Add(transaction);
            }
        }

        internal void Add(Fragment fragment, int containerViewId, string tag)
        {
            if (_added.Contains(fragment))
            {
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            }

            fragment.Id = containerViewId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.IsRemoving = false;
            fragment.FragmentManager = this;
            fragment.ParentFragment = _parent;
            fragment.Activity = _activity;
            _added.Add(fragment);
            var fromBackStack = _inBackStack.Remove(fragment);
            if (!fromBackStack)
            {
                fragment.OnAttach(_activity);
                // OnCreate, like the view callbacks in CreateView, always gets a null bundle,
                // since this stub saves and restores no state; Android passes the saved state when
                // a fragment is recreated.
                fragment.OnCreate(null);
            }

            if (_state != FragmentState.Destroyed)
            {
                CreateView(fragment);
                if (fromBackStack)
                {
                    fragment.ChildManager?.CreateViews();
                }

                Bring(fragment, FragmentState.Created, _state);
            }
        }

        internal void Remove(Fragment fragment, bool toBackStack = false)
        {
            if (!_added.Remove(fragment))
            {
                return;
            }

            fragment.IsRemoving = true;
            Bring(fragment, _state, FragmentState.Created);
            if (toBackStack)
            {
                fragment.ChildManager?.DestroyViews();
                DestroyView(fragment);
                _inBackStack.Add(fragment);
                return;
            }

            DestroyView(fragment);
            Destroy(fragment);
        }

        /// <summary>
        /// The views of its fragments and theirs, as their host's view goes to the back stack or
        /// comes back from it.
        /// </summary>
        private void DestroyViews()
        {
            foreach (var fragment in _added)
            {
                fragment.ChildManager?.DestroyViews();
                DestroyView(fragment);
            }
        }

        private void CreateViews()
        {
            foreach (var fragment in _added)
            {
                CreateView(fragment);
                fragment.ChildManager?.CreateViews();
            }
        }

        private void Destroy(Fragment fragment)
        {
            fragment.DispatchState(FragmentState.Destroyed);
            fragment.OnDestroy();
            fragment.OnDetach();
            fragment.Activity = null;
            fragment.FragmentManager = null;
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
            {
                return;
            }

            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }

            fragment.OnHiddenChanged(hidden);
        }

        /// <summary>
        /// Brings every fragment from the manager's state to the given one.
        /// </summary>
        internal void MoveTo(FragmentState state)
        {
            if (state == FragmentState.Destroyed)
            {
                foreach (var fragment in _added.ToList())
                {
                    Remove(fragment);
                }

                _inBackStack.ForEach(Destroy);
                _inBackStack.Clear();
            }
            else
            {
                foreach (var fragment in _added.ToList())
                {
                    Bring(fragment, _state, state);
                }
            }

            _state = state;
        }

        private void CreateView(Fragment fragment)
        {
            var container = FindContainer(fragment.Id);
            if (container == null && fragment.Id != 0)
            {
                // As Android: a fragment is shown only in a view its host holds.
                throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{fragment.Id:x} for fragment {fragment.GetType().Name}");
            }

            fragment.View = fragment.PerformCreateView(LayoutInflater.From(_activity), container);
            if (fragment.View != null)
            {
                if (fragment.View.Parent == null && container != null)
                {
                    container.AddView(fragment.View);
                }

                fragment.OnViewCreated(fragment.View, null);
            }

            fragment.OnActivityCreated(null);
        }

        private void DestroyView(Fragment fragment)
        {
            fragment.OnDestroyView();
            fragment.PerformDestroyView();
            if (fragment.View?.Parent is ViewGroup container)
            {
                container.RemoveView(fragment.View);
            }

            fragment.View = null;
        }

        private ViewGroup FindContainer(int id)
        {
            if (id == 0)
            {
                return null;
            }

            return (_parent != null ? _parent.View?.FindViewById(id) : _activity.FindViewById(id)) as ViewGroup;
        }

        private static void Bring(Fragment fragment, FragmentState from, FragmentState to)
        {
            for (var state = from; state < to; state++)
            {
                if (state == FragmentState.Created)
                {
                    fragment.OnStart();
                    fragment.PerformStart();
                }
                else if (state == FragmentState.Started)
                {
                    fragment.OnResume();
                    fragment.IsResumed = true;
                }

                fragment.DispatchState(state + 1);
            }

            for (var state = from; state > to; state--)
            {
                fragment.DispatchState(state - 1);
                if (state == FragmentState.Resumed)
                {
                    fragment.IsResumed = false;
                    fragment.OnPause();
                }
                else if (state == FragmentState.Started)
                {
                    fragment.OnStop();
                    fragment.PerformStop();
                }
            }
        }
    }
}
