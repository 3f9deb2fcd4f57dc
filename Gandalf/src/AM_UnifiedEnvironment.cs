using Model;

namespace Gandalf
{
    /// <summary>
    /// The unified environment ids of the programs that demo mode names, as the model numbers
    /// them (HearingGlobals). BeastMode is the focus-in-noise program, HeadsetMic the partner
    /// microphone, StreamerDemoStereo the TV streamer.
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
        StreamerDemoStereo = HearingGlobals.SASStreamerUnifiedEnvironmentId
    }
}
