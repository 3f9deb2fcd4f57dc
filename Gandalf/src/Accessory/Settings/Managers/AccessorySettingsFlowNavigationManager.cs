namespace Gandalf.Accessory.Settings.Managers
{
    /// <summary>
    /// Moves between the pages of the accessory settings flow.
    /// </summary>
    public class AccessorySettingsFlowNavigationManager
    {
    }
}
