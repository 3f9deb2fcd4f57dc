/*
 * Base settings item contract: a header and a description, both given as StringsIds.
 */
using Gandalf.Classes;
using Gandalf.Utils;

namespace Gandalf.ViewModels.SettingsItem
{
    public interface IHeaderSettingsItem
    {
        StringsIds HeaderText { get; }

        StringsIds DescriptionText { get; }
    }
}
