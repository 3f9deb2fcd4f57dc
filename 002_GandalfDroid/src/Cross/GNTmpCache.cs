using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Cross
{
    /// <summary>
    /// Keeps the view models of fragments that are being remade, each under its tag, until its
    /// fragment takes it back; taking one leaves the others in the cache.
    /// </summary>
    public class GNTmpCache : IMvxMultipleViewModelCache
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
