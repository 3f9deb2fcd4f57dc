/*
 * Declares whether the phone and hearing system support direct streaming and whether the aids are
 * bonded as ASHA, plus a change event.
 */
using System;
namespace Gandalf.Helpers
{
    public interface IDirectStreamingManager
    {
        event EventHandler<bool> DirectAudioStreamingMenuItemPreconditionsChanged;
        bool IsMobileDeviceSupportingStreaming();
        bool IsHearingSystemSupportingStreaming();
        bool IsHearingAidsBondedAsAsha();
    }
}
