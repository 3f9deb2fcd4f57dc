namespace Gandalf.Accessory.Settings.Page.Base
{
    /// <summary>
    /// The accessory the settings flow is started for.
    /// </summary>
    public class AccessorySettingsFlowParameter
    {
    }
}
