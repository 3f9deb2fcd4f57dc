namespace CyveZo.XPlatform.CloudCommonData.ModelData
{
    /// <summary>
    /// State of a live assistance session.
    /// </summary>
    public class TeleAudiologySessionStatus
    {
        public TAFSWConnectionStatus FSWConnectionStatus { get; set; }

        public TAAppConnectionStatus PatientConnectionStatus { get; set; }

        public TAAppRejectedReasonCode RejectedReason { get; set; }
    }
}
