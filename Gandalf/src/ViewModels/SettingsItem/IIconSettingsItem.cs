/*
 * Adds an icon name to the header and description of a settings item.
 */
using Gandalf.Classes;
namespace Gandalf.ViewModels.SettingsItem
{
    public interface IIconSettingsItem : IHeaderSettingsItem
    {
        string IconName { get; }
    }
}
