using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Fragments;

namespace Gandalf.Droid.Shared.Adapters
{
    /// <summary>
    /// Pages of fragments that show view models the activity already holds: each page's fragment
    /// is created with the view model instance of its FragmentInfo, not a newly loaded one.
    /// </summary>
    public class GNFragmentPagerAdapter : FragmentPagerAdapter
    {
        private readonly List<FragmentInfo> _fragments;

        public GNFragmentPagerAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
            : base(fragmentManager)
        {
            _fragments = fragments.ToList();
        }

        public override int Count => _fragments.Count;

        public override Fragment GetItem(int position)
        {
            var info = _fragments[position];
            var fragment = (Fragment)Activator.CreateInstance(info.FragmentType);
            if (fragment is IMvxFragmentView view)
            {
                view.ViewModel = info.ViewModel;
            }

            return fragment;
        }

        public class FragmentInfo
        {
            public FragmentInfo(string title, Type fragmentType, IMvxViewModel viewModel)
            {
                Title = title;
                FragmentType = fragmentType;
                ViewModel = viewModel;
            }

            public string Title { get; }

            public Type FragmentType { get; }

            public IMvxViewModel ViewModel { get; }
        }
    }
}
