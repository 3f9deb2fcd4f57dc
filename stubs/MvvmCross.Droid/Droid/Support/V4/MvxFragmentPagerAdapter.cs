// Stand-in for MvvmCross 5.1 (not served): a view pager whose pages are view-model fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Fragments;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>
    /// Page n is a new fragment of the n-th info's type, with a new view model of its type.
    /// </summary>
    public class MvxFragmentPagerAdapter : FragmentPagerAdapter
    {
        private readonly List<FragmentInfo> _fragments;

        public MvxFragmentPagerAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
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
                view.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(info.ViewModelType, null, null), null);
            }
            return fragment;
        }

        public class FragmentInfo
        {
            public FragmentInfo(string title, Type fragmentType, Type viewModelType)
            {
                Title = title;
                FragmentType = fragmentType;
                ViewModelType = viewModelType;
            }

            public string Title { get; }

            public Type FragmentType { get; }

            public Type ViewModelType { get; }
        }
    }
}
