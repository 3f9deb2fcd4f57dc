using System;
using Model.Managers.Scanning;

namespace Gandalf.PairingFlow.Interfaces
{
    /// <summary>
    /// Interface for providing the data for the MFD pairing flow
    /// </summary>
    public interface IPairingFlowUserData : ICloneable
    {
        /// <summary>
        /// ICloneable is required so that the data can be copied for the snapshot.
        /// </summary>
        Gandalf.PairingFlow.ViewModels.PairingFlowViewModelParameters ViewModelParameters { get; set; }

        BleScanPair SelectedBleScanPair { get; set; }

    }
}
