/*
 * Declares setting volume, mute and unmute for microphone and device on a chosen side.
 */
using System;

namespace Gandalf.Managers.VolumeManager
{
    /// <summary>
    /// Flags: All is 3, equal to Left | Right, so one call can address both sides.
    /// </summary>
    [Flags]
    public enum VolumeSide
    {
        Unknown = 0,
        Left = 1,
        Right = 2,
        All = 3
    }

    public interface IVolumeManager
    {
        void SetMicrophoneVolume(VolumeSide side, int volume);

        void SetMicrophoneMute(VolumeSide side, bool muted);

        void SetMicrophoneUnmute(VolumeSide side);

        void SetDeviceVolume(VolumeSide side, int volume);

        void SetDeviceMute(VolumeSide side, bool muted);

        void SetDeviceUnmute(VolumeSide side);
    }
}
