// Stand-in for the Android support library (not served): Android.Support.V4.App.FragmentTransaction, a set of fragment changes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Its changes are made together, in the order given, when the manager runs it. A replace
    /// removes the fragments of the container first; undoing puts them back.
    /// </summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Op> _ops = new List<Op>();
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        internal bool AddedToBackStack { get; private set; }

        public string BackStackName { get; private set; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) =>
            With(new Op(OpKind.Add, containerViewId, fragment, tag));

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) =>
            With(new Op(OpKind.Replace, containerViewId, fragment, tag));

        public FragmentTransaction Remove(Fragment fragment) => With(new Op(OpKind.Remove, fragment.Id, fragment, fragment.Tag));

        public FragmentTransaction Show(Fragment fragment) => With(new Op(OpKind.Show, fragment.Id, fragment, fragment.Tag));

        public FragmentTransaction Hide(Fragment fragment) => With(new Op(OpKind.Hide, fragment.Id, fragment, fragment.Tag));

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            BackStackName = name;
            return this;
        }

        /// <summary>
        /// The host shows no animation.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction SetTransition(int transit) => this;

        public int Commit()
        {
            CheckNotCommitted();
            _manager.Enqueue(this);
            // Returns the back stack size as it is before this transaction runs, even when
            // AddToBackStack was not called; the support library returns the entry's index only
            // for a transaction put on the back stack, and a negative number otherwise.
            return _manager.BackStackEntryCount;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow()
        {
            CheckNotCommitted();
            _manager.ExecutePendingTransactions();
            // Runs even after AddToBackStack and pushes the entry, whereas the support library's
            // commitNow throws IllegalStateException for a transaction added to the back stack.
            _manager.Run(this);
        }

        public void CommitNowAllowingStateLoss() => CommitNow();

        internal void Do()
        {
            foreach (var op in _ops)
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        _manager.Add(op.Fragment, op.ContainerViewId, op.Tag);
                        break;
                    case OpKind.Replace:
                        op.Replaced = _manager.Fragments.Where(f => f.Id == op.ContainerViewId && f != op.Fragment).ToList();
                        op.Replaced.ForEach(f => _manager.Remove(f, AddedToBackStack));
                        _manager.Add(op.Fragment, op.ContainerViewId, op.Tag);
                        break;
                    case OpKind.Remove:
                        _manager.Remove(op.Fragment, AddedToBackStack);
                        break;
                    case OpKind.Show:
                        _manager.SetHidden(op.Fragment, false);
                        break;
                    case OpKind.Hide:
                        _manager.SetHidden(op.Fragment, true);
                        break;
                }
            }
        }

        internal void Undo()
        {
            foreach (var op in Enumerable.Reverse(_ops))
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        _manager.Remove(op.Fragment);
                        break;
                    case OpKind.Replace:
                        _manager.Remove(op.Fragment);
                        op.Replaced.ForEach(f => _manager.Add(f, f.Id, f.Tag));
                        break;
                    case OpKind.Remove:
                        _manager.Add(op.Fragment, op.ContainerViewId, op.Tag);
                        break;
                    case OpKind.Show:
                        _manager.SetHidden(op.Fragment, true);
                        break;
                    case OpKind.Hide:
                        _manager.SetHidden(op.Fragment, false);
                        break;
                }
            }
        }

        private FragmentTransaction With(Op op)
        {
            _ops.Add(op);
            return this;
        }

        private void CheckNotCommitted()
        {
            if (_committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }

            _committed = true;
        }

        private enum OpKind
        {
            Add,
            Replace,
            Remove,
            Show,
            Hide,
        }

        private sealed class Op
        {
            public Op(OpKind kind, int containerViewId, Fragment fragment, string tag)
            {
                Kind = kind;
                ContainerViewId = containerViewId;
                Fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
                Tag = tag;
            }

            public OpKind Kind { get; }

            public int ContainerViewId { get; }

            public Fragment Fragment { get; }

            public string Tag { get; }

            public List<Fragment> Replaced { get; set; } = new List<Fragment>();
        }
    }
}
