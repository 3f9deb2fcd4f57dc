/*
 * Opens app settings, Bluetooth settings or any URL, each call returning a Task<bool>.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.OpenUrlManager
{
    public interface IOpenUrlService
    {
        Task<bool> OpenSettingsUrl();
        Task<bool> OpenUrl(string url);
        Task<bool> OpenBluetoothSettings();
    }
}
