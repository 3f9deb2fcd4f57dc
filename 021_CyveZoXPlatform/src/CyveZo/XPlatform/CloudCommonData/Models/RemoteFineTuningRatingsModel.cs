using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The patient's rating of a fitting.
    /// </summary>
    public class RemoteFineTuningRatingsModel
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
