namespace Gandalf.PairingFlow.Scanning
{
    /// <summary>
    /// Moves between the pages of the pairing flow.
    /// </summary>
    public class PairingFlowNavigationManager
    {
    }
}
