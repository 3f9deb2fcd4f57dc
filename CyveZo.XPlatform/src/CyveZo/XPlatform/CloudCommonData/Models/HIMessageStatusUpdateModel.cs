using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Acknowledges messages for the given hearing instruments.
    /// </summary>
    public class HIMessageStatusUpdateModel
    {
        public string DeviceID { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

        public List<HIMessage> Messages { get; set; }
    }
}
