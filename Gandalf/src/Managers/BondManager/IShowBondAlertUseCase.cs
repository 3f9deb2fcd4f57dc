/*
 * Declares a single decision of whether to show the bond alert.
 */
namespace Gandalf.Managers.BondManager
{
    public interface IShowBondAlertUseCase
    {
        bool DoShowAlert();
    }
}
