/*
 * Switch settings item with a bool value, a toggle flag and an async write of the value.
 */
using System.Threading.Tasks;

namespace Gandalf.ViewModels.SettingsItem
{
    public interface ISwitchSettings : IHeaderSettingsItem
    {
        bool SwitchValue { get; set; }

        bool IsToggleSetting { get; }

        Task<bool> WriteSwitchValue(bool value);
    }
}
