// Stand-in for the Android support library (not served): Android.Support.V4.App.FragmentPagerAdapter, a fragment per page.
using System;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Each page is a fragment, added to the pager the first time and kept (detached and
    /// attached again) after that; its tag names the pager and the position.
    /// </summary>
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private FragmentTransaction _transaction;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _transaction ??= _fragmentManager.BeginTransaction();
            var name = $"android:switcher:{container.Id}:{GetItemId(position)}";
            var fragment = _fragmentManager.FindFragmentByTag(name);
            if (fragment != null)
            {
                _transaction.Show(fragment);
            }
            else
            {
                fragment = GetItem(position);
                _transaction.Add(container.Id, fragment, name);
            }

            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _transaction ??= _fragmentManager.BeginTransaction();
            _transaction.Hide((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            var transaction = _transaction;
            _transaction = null;
            transaction?.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}
