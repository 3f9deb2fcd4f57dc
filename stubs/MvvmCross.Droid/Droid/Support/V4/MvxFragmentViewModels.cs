// Stand-in for MvvmCross 5.1 (not served): where a fragment's view model comes from.
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Fragments;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Support.V4
{
    internal static class MvxFragmentViewModels
    {
        /// <summary>
        /// A fragment made without a view model gets the one kept for its tag, else the one its
        /// arguments request, else one of its ViewModel property's type.
        /// </summary>
        public static void EnsureViewModel(IMvxFragmentView fragment, Bundle arguments)
        {
            if (fragment.ViewModel != null)
            {
                return;
            }
            var viewModelType = MvxViewsContainer.ViewModelTypeOf(fragment.GetType());
            if (viewModelType == null)
            {
                return;
            }
            if (Mvx.TryResolve(out IMvxMultipleViewModelCache cache))
            {
                var cached = cache.GetAndClear(viewModelType, fragment.UniqueImmutableCacheTag);
                if (cached != null)
                {
                    fragment.ViewModel = cached;
                    return;
                }
            }
            var text = arguments?.GetString(MvxFragmentsPresenter.ViewModelRequestBundleKey);
            var request = text == null ? null : Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(text);
            if (request?.ViewModelType == null || !viewModelType.IsAssignableFrom(request.ViewModelType))
            {
                request = new MvxViewModelRequest(viewModelType, null, null);
            }
            fragment.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
        }

        /// <summary>
        /// Keeps the view model for the fragment that is remade from the saved state.
        /// </summary>
        public static void Keep(IMvxFragmentView fragment)
        {
            if (fragment.ViewModel != null && Mvx.TryResolve(out IMvxMultipleViewModelCache cache))
            {
                cache.Cache(fragment.ViewModel, fragment.UniqueImmutableCacheTag);
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    public static class MvxFragmentExtensions
    {
        /// <summary>
        /// Inflates the layout with the fragment's binding context.
        /// </summary>
        public static Android.Views.View BindingInflate(this IMvxFragmentView fragment, int resourceId, Android.Views.ViewGroup viewGroup)
        {
            return MvvmCross.Binding.Droid.BindingContext.MvxAndroidBindingContextOwnerExtensions.BindingInflate(fragment, resourceId, viewGroup);
        }
    }
}
