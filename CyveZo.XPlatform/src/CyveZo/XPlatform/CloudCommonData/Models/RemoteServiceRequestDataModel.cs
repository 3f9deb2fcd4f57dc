/*
 * Holds one remote service request: its id and status, its description, the automatic and
 * dispenser replies, the time it was received, and the instruments it concerns.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A remote service request and the dispenser's answer to it.
    /// </summary>
    public class RemoteServiceRequestDataModel
    {
        public string RSRID { get; set; }

        public RSRStatus RSRStatus { get; set; }

        public string Description { get; set; }

        public string AutoReplyMsg { get; set; }

        public string DispenserMsg { get; set; }

        public DateTimeOffset ReceivedDate { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
