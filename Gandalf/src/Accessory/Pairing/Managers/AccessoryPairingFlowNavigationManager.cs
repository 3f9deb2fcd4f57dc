namespace Gandalf.Accessory.Pairing.Managers
{
    /// <summary>
    /// Moves between the pages of the accessory pairing flow.
    /// </summary>
    public class AccessoryPairingFlowNavigationManager
    {
    }
}
