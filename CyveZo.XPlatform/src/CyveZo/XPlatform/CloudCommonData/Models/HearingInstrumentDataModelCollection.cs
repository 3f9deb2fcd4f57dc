using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The hearing instruments of one request.
    /// </summary>
    public class HearingInstrumentDataModelCollection
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
