/*
 * String identifiers for three views. As constants, they are inlined into calling code at compile
 * time.
 */
namespace Gandalf
{
    public static class ViewIds
    {
        public const string RemoteFineTuningViewId = "RemoteFineTuningView";
        public const string RemoteFirmwareUpdateViewId = "RemoteFirmwareUpdate";
        public const string HearingAidUpdatesViewId = "HearingAidUpdatesView";
    }
}
