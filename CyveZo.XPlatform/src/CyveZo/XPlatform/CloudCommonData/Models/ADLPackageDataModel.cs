using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Adaptive learning data of one instrument: its fitted programs and the raw data (Base64).
    /// </summary>
    public class ADLPackageDataModel
    {
        public EarSide Side { get; set; }

        public uint FittedPrograms { get; set; }

        public uint[] ProgramEnvironmentIds { get; set; }

        public string ADLRawData { get; set; }
    }
}
