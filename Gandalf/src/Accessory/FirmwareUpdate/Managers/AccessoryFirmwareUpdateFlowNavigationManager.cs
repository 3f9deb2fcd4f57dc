namespace Gandalf.Accessory.FirmwareUpdate.Managers
{
    /// <summary>
    /// Moves between the pages of the accessory firmware update flow.
    /// </summary>
    public class AccessoryFirmwareUpdateFlowNavigationManager
    {
    }
}
