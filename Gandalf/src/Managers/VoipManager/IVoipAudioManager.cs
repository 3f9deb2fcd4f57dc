/*
 * Declares routing call audio, disposal, and an event when the route changes.
 */
using System;

namespace Gandalf.Managers.VoipManager
{
    public enum VoipAudioRoute
    {
        Speaker = 0,
        /// <summary>
        /// HI takes the value 1 and Bluetooth is set to it, so the two names compare equal.
        /// </summary>
        HI,
        // The hearing instruments are the Bluetooth route.
        Bluetooth = HI
    }

    public interface IVoipAudioManager
    {
        void RouteAudio(VoipAudioRoute audioRoute);
        void Dispose();
        event EventHandler<VoipAudioRoute> VoipAudioRouteChanged;
    }
}
