/*
 * Lets a dialog view model hand back its last navigation result asynchronously.
 */
using System.Threading.Tasks;

namespace Gandalf.ViewModels.Base
{
    public interface IDialogNavigationResultViewModel
    {
        Task<bool> GetLastNavigationResult();
    }
}
