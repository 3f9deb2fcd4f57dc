using Model;

namespace CyveZo.App.Tracking.Gandalf
{
    /// <summary>
    /// Unified environment ids of the programs that have a name of their own in demo mode, taken
    /// from the model's ids of the same environments.
    /// </summary>
    public enum AM_UnifiedEnvironment
    {
        GetAll = HearingGlobals.AllAroundUnifiedEnvironmentId,
        Restaurant = HearingGlobals.RestaurantUnifiedEnvironmentId,
        Music = HearingGlobals.MusicUnifiedEnvironmentId,
        Outdoor = HearingGlobals.OutdoorUnifiedEnvironmentId,
        Lecture = HearingGlobals.LectureUnifiedEnvironmentId,
        Traffic = HearingGlobals.TrafficUnifiedEnvironmentId,
        BeastMode = HearingGlobals.HearInNoiseUnifiedEnvironmentId,
        HeadsetMic = HearingGlobals.SpouseMicUnifiedEnvironmentId,
        StreamerDemoStereo = HearingGlobals.SASStreamerUnifiedEnvironmentId,
    }
}
