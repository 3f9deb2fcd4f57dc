using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The patient's rating of a fitting: how it is (Value) and, after a follow-up fitting, how it
    /// compares with the one before.
    /// </summary>
    public class RemoteFineTuningRatingsModel
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

        public RFTRatingsStatus Status { get; set; }

        public RFTRatingsValue Value { get; set; }

        public bool IsFirstFit { get; set; }

        public FittingComparisonValue FittingComparison { get; set; }
    }
}
