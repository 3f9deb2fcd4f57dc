// Stand-in for MvvmCross 5.1 (not served): the fragments a host activity shows, and their view models.
using System;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.Views;

namespace MvvmCross.Droid.Shared.Fragments
{
    public interface IMvxFragmentView : IMvxBindingContextOwner, IMvxView
    {
        /// <summary>
        /// The tag under which the fragment's view model is kept while the fragment is remade.
        /// </summary>
        string UniqueImmutableCacheTag { get; }
    }
}

namespace MvvmCross.Droid.Shared.Caching
{
    public interface IMvxCachedFragmentInfo
    {
        string Tag { get; }

        Type FragmentType { get; }

        Type ViewModelType { get; }

        int ContentId { get; }

        bool AddToBackStack { get; }

        MvvmCross.Droid.Shared.Fragments.IMvxFragmentView CachedFragment { get; set; }
    }

    public class MvxCachedFragmentInfo : IMvxCachedFragmentInfo
    {
        public MvxCachedFragmentInfo(string tag, Type fragmentType, Type viewModelType, int contentId, bool addToBackStack)
        {
            Tag = tag;
            FragmentType = fragmentType;
            ViewModelType = viewModelType;
            ContentId = contentId;
            AddToBackStack = addToBackStack;
        }

        public string Tag { get; }

        public Type FragmentType { get; }

        public Type ViewModelType { get; }

        public int ContentId { get; }

        public bool AddToBackStack { get; }

        public MvvmCross.Droid.Shared.Fragments.IMvxFragmentView CachedFragment { get; set; }
    }
}
