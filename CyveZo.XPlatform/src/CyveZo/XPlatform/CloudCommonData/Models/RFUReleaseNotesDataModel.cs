namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Release notes of a firmware update.
    /// </summary>
    public class RFUReleaseNotesDataModel
    {
        /// <summary>
        /// The same for instruments that get the same notes.
        /// </summary>
        public int MarketingInfoId { get; set; }

        public string MarketingInfo { get; set; }

        public HearingInstrumentDataModel HearingInstrument { get; set; }
    }
}
