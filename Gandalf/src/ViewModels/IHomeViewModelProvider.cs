/*
 * Reports whether a home view model exists or is shown, and returns it.
 */
namespace Gandalf.ViewModels
{
    public interface IHomeViewModelProvider
    {
        bool IsHomeViewModelAvailable();
        bool IsHomeCurrentlyPresented();
        HomeViewModel GetCurrentHomeViewModel();
    }
}
