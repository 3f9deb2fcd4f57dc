// Stand-in for MvvmCross 5.1 (not served): navigation service over the view dispatcher.
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.Navigation
{
    /// <summary>
    /// Where a navigation service keeps values between two view models; this stand-in keeps none.
    /// </summary>
    public interface IMvxNavigationCache
    {
    }

    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel;
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>
    /// Hands requests to the platform's view dispatcher; without one nothing is shown and Close
    /// answers false.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public MvxNavigationService()
        {
        }

        /// <summary>
        /// The view dispatcher loads the view models it shows, so neither is kept.
        /// </summary>
        public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
        {
        }

        private static IMvxViewDispatcher ViewDispatcher => MvxSingleton<IMvxMainThreadDispatcher>.Instance as IMvxViewDispatcher;

        public Task Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel
        {
            ViewDispatcher?.ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), null, presentationBundle));
            return Task.CompletedTask;
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var dispatcher = ViewDispatcher;
            return Task.FromResult(dispatcher != null && dispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel)));
        }
    }
}
