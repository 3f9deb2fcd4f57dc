using System.Linq;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The settings of one instrument as a service request sends them: its ear, its algorithm
    /// family, and the gain and standard-feature data read from it.
    /// </summary>
    public class AppHISettingModel
    {
        public AppHISettingModel(EarSide earSide, AlgoPackage algoPackage)
        {
            EarSide = earSide;
            AlgoPackage = algoPackage;
        }

        public EarSide EarSide { get; set; }

        public AlgoPackage AlgoPackage { get; set; }

        public byte[] GainData { get; set; } = new byte[0];

        public byte[] StandardFeatures { get; set; } = new byte[0];

        /// <summary>
        /// Appends the data read from the instrument; null adds nothing.
        /// </summary>
        public void AddData(byte[] gainData, byte[] standardFeatures)
        {
            GainData = GainData.Concat(gainData ?? new byte[0]).ToArray();
            StandardFeatures = StandardFeatures.Concat(standardFeatures ?? new byte[0]).ToArray();
        }
    }
}
