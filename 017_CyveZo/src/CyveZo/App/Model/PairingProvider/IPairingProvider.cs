using System;
using System.Threading.Tasks;
using CyveZo.App.Model.Managers.Scanning;

namespace CyveZo.App.Model.PairingProvider
{
    /// <summary>
    /// Left and Right are separate bits and Both is 3. Test with HasFlag.
    /// </summary>
    [Flags]
    public enum PairingConfiguration
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = Left | Right
    }

    public interface IPairingProvider
    {
        event EventHandler OnPairingChanged;

        PairingConfiguration Configuration { get; }

        /// <summary>
        /// The LE Audio streaming support flag is passed in by the caller, not looked up.
        /// </summary>
        Task CreateBondAsync(BleScanPair scanPair, bool isMobileDeviceSupportingLeAudioStreaming);
    }
}
