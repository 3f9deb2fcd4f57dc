/*
 * Declares opening the Android Bluetooth settings, returning a bool asynchronously.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.OpenUrlManager
{
    public interface IDroidOpenUrlManager
    {
        Task<bool> OpenBluetoothSettings();
    }
}
