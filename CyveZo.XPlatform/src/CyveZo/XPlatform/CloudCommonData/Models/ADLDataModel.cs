using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Adaptive learning data of hearing instruments, Base64 encoded.
    /// </summary>
    public class ADLDataModel
    {
        public string ADLPackage { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
