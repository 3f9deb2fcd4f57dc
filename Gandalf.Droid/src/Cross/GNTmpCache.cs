using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Cross
{
    /// <summary>
    /// Keeps the view models of fragments that are being remade, each under its tag, until its
    /// fragment takes it back; taking one leaves the others in the cache.
    /// </summary>
    public class GNTmpCache : MvxMultipleViewModelCache
    {
    }
}
