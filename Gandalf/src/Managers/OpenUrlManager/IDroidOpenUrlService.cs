/*
 * Declares one async operation for opening Bluetooth settings, reporting a boolean result.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.OpenUrlManager
{
    public interface IDroidOpenUrlService
    {
        Task<bool> OpenBluetoothSettings();
    }
}
