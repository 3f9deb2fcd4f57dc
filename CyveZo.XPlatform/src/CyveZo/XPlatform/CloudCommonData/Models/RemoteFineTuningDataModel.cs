/*
 * Holds one remote fine-tuning record: its id and status code, the serialised package in
 * PackageData, a service request id in RSRID, the time it was received, and the instruments it
 * applies to.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A remote fine-tuning record of the cloud.
    /// </summary>
    public class RemoteFineTuningDataModel
    {
        public string RFTID { get; set; }

        public RFTStatus RFTStatus { get; set; }

        public string Description { get; set; }

        public string PackageData { get; set; }

        public uint LastFittedID { get; set; }

        public string RSRID { get; set; }

        public DateTimeOffset ReceivedDate { get; set; }

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
