namespace Gandalf.PairingFlow.ViewModels
{
    /// <summary>
    /// Parameters handed to the pages of the pairing flow.
    /// </summary>
    public class PairingFlowViewModelParameters
    {
    }
}
