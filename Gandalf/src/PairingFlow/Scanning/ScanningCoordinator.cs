namespace Gandalf.PairingFlow.Scanning
{
    /// <summary>
    /// Coordinates the scanning for hearing instruments during the pairing flow.
    /// </summary>
    public class ScanningCoordinator
    {
    }
}
