// Stand-in for Mono.Android (not served): Android.Telecom.CallAudioState, where a call's sound goes.
namespace Android.Telecom
{
    public sealed class CallAudioState : Java.Lang.Object
    {
        /// <summary>
        /// The routes the host offers: earpiece, Bluetooth and speaker.
        /// </summary>
        internal const CallAudioRoute SupportedRoutes = CallAudioRoute.Earpiece | CallAudioRoute.Bluetooth | CallAudioRoute.Speaker;

        public CallAudioState(bool muted, CallAudioRoute route, CallAudioRoute supportedRouteMask)
        {
            IsMuted = muted;
            Route = route;
            SupportedRouteMask = supportedRouteMask;
        }

        public bool IsMuted { get; }

        public CallAudioRoute Route { get; }

        public CallAudioRoute SupportedRouteMask { get; }

        public override string ToString() => $"[AudioState isMuted: {IsMuted}, route: {Route}, supportedRouteMask: {SupportedRouteMask}]";
    }
}
