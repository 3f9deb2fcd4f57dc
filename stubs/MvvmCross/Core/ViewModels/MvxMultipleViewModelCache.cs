// Stand-in for MvvmCross 5.1 (not served): view models kept while their views are remade.
using System;
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxMultipleViewModelCache
    {
        void Cache(IMvxViewModel toCache, string viewModelTag);

        /// <summary>
        /// The view model kept under the tag if it is of the type, taken out of the cache; else null.
        /// </summary>
        IMvxViewModel GetAndClear(Type viewModelType, string viewModelTag);
    }

    public class MvxMultipleViewModelCache : IMvxMultipleViewModelCache
    {
        private readonly Dictionary<string, IMvxViewModel> _cached = new Dictionary<string, IMvxViewModel>();

        public void Cache(IMvxViewModel toCache, string viewModelTag)
        {
            lock (_cached)
            {
                _cached[viewModelTag ?? string.Empty] = toCache;
            }
        }

        public IMvxViewModel GetAndClear(Type viewModelType, string viewModelTag)
        {
            lock (_cached)
            {
                var key = viewModelTag ?? string.Empty;
                if (!_cached.TryGetValue(key, out var viewModel) || !viewModelType.IsInstanceOfType(viewModel))
                {
                    return null;
                }
                _cached.Remove(key);
                return viewModel;
            }
        }
    }
}
