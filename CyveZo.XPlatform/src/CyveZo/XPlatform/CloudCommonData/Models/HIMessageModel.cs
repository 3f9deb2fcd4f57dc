using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Asks for the messages of the given hearing instruments.
    /// </summary>
    public class HIMessageModel
    {
        public string DeviceID { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

        public HIMessageType MessageType { get; set; }
    }
}
