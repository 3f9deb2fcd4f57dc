/*
 * Exposes one accessory setting as a switch. The constructor seeds the shown state.
 * WriteSwitchValue sends the negated switch value to the device, and only when the device reports
 * success does it record the resulting state with the tracker.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.ViewModels.SettingsItem;
using CyveZo.App.Accessory.Device;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;

namespace Gandalf.Accessory.Settings.Page.SettingTypes;

internal class EncryptionEnabled : ISwitchSettings, IHeaderSettingsItem
{
    private readonly IAccessoryDevice _accessory;
    private readonly ITracker _tracker;

    public StringsIds HeaderText { get; } = new ("ACCSettingsAuracastTitle");
    public StringsIds DescriptionText { get; } = new ("ACCSettingsAuracastBody");

    public EncryptionEnabled(IAccessoryDevice accessory, bool enabled, ITracker tracker)
    {
        _accessory = accessory;
        _tracker = tracker;
        SwitchValue = enabled;
    }

    public bool SwitchValue { get; set; }

    /// <summary>
    /// Returns the success flag from the result tuple's second item and leaves SwitchValue
    /// unchanged. For example, a value of true sends false to the device and, on success, tracks
    /// false.
    /// </summary>
    public async Task<bool> WriteSwitchValue(bool value)
    {
        var result = await _accessory.SetEncryptionEnabled(!value);
        var success = result.Item2;
        if (success)
        {
            _tracker.GetEvent<IAccessorySettingEvent>().AccessoryAuracastState(_accessory.AccessoryType, !value);
        }
        return success;
    }

    public bool IsToggleSetting => false;
}
